/*
 * Returns the midpoint between the largest and smallest non-null doubles in a group. Accumulate
 * and Merge keep only the running upper and lower bounds plus a flag for whether any value has
 * been seen, so state stays fixed-size. Terminate averages the two bounds.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
    public struct MidRange
    {
        // running upper and lower values
        private double upper;
        private double lower;
        /// <summary>
        /// Stays true until a non-null value arrives, so Terminate returns null instead of
        /// averaging the infinite seeds.
        /// </summary>
        private bool m_null;

        // Initialize the app
        public void Init()
        {
            // The infinite seeds make the first value replace both bounds; a first value of 5 sets
            // upper and lower to 5.
            upper = Double.NegativeInfinity;
            lower = Double.PositiveInfinity;
            m_null = true;
        }

        // Accumulate the numbers
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                if (value.Value > upper)
                {
                    upper = value.Value;
                }
                if (value.Value < lower)
                {
                    lower = value.Value;
                }
                m_null = false;
            }
        }

        // Merge this group to another
        public void Merge(MidRange Group)
        {
            if (!Group.m_null)
            {
                m_null = false;
            }
            // An empty group's infinite seeds never win these comparisons, so merging it leaves
            // the bounds unchanged.
            if (Group.upper > upper)
            {
                upper = Group.upper;
            }
            if (Group.lower < lower)
            {
                lower = Group.lower;
            }
        }

        // Terminate() and return result
        public SqlDouble Terminate()
        {
            // return null if no data provided
            if (m_null)
            {
                return SqlDouble.Null;
            }

            // For values 2, 9 and 4 this gives (9 + 2) / 2 = 5.5.
            double theMid = (upper + lower) / 2.0;
            return new SqlDouble(theMid);
        }
    }
}

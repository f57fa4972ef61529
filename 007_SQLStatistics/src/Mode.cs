using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// State is a count per bin, so size grows with distinct bins rather than with rows.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct Mode : IBinarySerialize
    {
        // dictionary to hold number counts
        private Dictionary<double, Int64> theModals;

        // Parameters
        private double bar;
        private double offset;
        /// <summary>
        /// True until the first row. Until then, bar and offset hold no caller values and must not
        /// be compared.
        /// </summary>
        private bool m_null;

        // Initialize the app
        public void Init()
        {
            theModals = new Dictionary<double, Int64>();
            m_null = true;
        }

        // Accumulate the numbers
        public void Accumulate(SqlDouble Value, SqlDouble WindowSize, SqlDouble Offset)
        {
            if (Value.IsNull || WindowSize.IsNull || Offset.IsNull)
            {
                throw new Exception("Mode: null value encountered - all values must be non-null");
            }

            // Record the bar-size and offset into aggregate variables if not already set
            if (m_null)
            {
                // Bin width and offset come from the first row, and every later row and merged
                // group must match them exactly.
                this.bar = WindowSize.Value;
                this.offset = Offset.Value;
                m_null = false;
            }
            // Check that the bar-size has not changed
            else if (bar != WindowSize.Value)
            {
                throw new ArgumentException(string.Format("Mode: the requested bar width has changed from {0:G} to {1:G}. It should be constant.", bar, WindowSize.Value));
            }
            else if (offset != Offset.Value)
            {
                throw new ArgumentException(string.Format("Mode: the requested offset has changed from {0:G} to {1:G}. It should be constant.", offset, Offset.Value));
            }

            // Determine the range to which we have assigned the value
            double newmode;
            // A width of zero bins nothing, so each distinct value counts separately.
            if (bar == 0.0)
            {
                // use the raw incoming value;
                newmode = Value.Value;
            }
            else
            {
                // Snaps the value down to the lower edge of its bin. With bar 5 and offset 1, the
                // value 12 gives floor(11/5)*5 + 1 = 11.
                newmode = Math.Floor((Value.Value - offset) / bar) * bar + offset;
            }

            // Add the value and initialize to 1 the first time through
            if (theModals.ContainsKey(newmode))
            {
                Dictionary<double, Int64> tmp = theModals;
                double nm = newmode;
                tmp[nm] = tmp[nm] + 1;
            }
            else
            {
                theModals.Add(newmode, 1);
            }

            // Check that the bin count is not too large
            if (theModals.Count >= Constants.maxterms/2)
            {
                throw new Exception(string.Format("Mode: too many distinct values encountered: the maximum number of distinct values as configured is {0:#,###}.",Constants.maxterms/2));
            }
        }

        // Merge this group to another
        public void Merge(Mode Group)
        {
            // Nothing to do if aggregate was empty to start with

            if (Group.m_null)
            {
                // An empty group must be skipped before the parameter check, since its bar and
                // offset were never set.
                return;
            }

            // Check bin width and offset
            if (m_null)
            {
                m_null = false;
                bar = Group.bar;
                offset = Group.offset;
            }
            else if (bar != Group.bar)
            {
                throw new ArgumentException(string.Format("Mode: the requested bar width has changed from {0:G} to {1:G}. It should be constant.", bar, Group.bar));
            }
            else if (offset != Group.offset)
            {
                throw new ArgumentException(string.Format("Mode: the requested offset has changed from {0:G} to {1:G}. It should be constant.", offset, Group.offset));
            }

            foreach (KeyValuePair<double, Int64> genericPair in Group.theModals)
            {
                // Try and find the pair in the main hash table
                if (theModals.ContainsKey(genericPair.Key))
                {
                    // add to the count if the paid is found
                    Dictionary<double, Int64> tmp = theModals;
                    double nm = genericPair.Key;
                    tmp[nm] = tmp[nm] + genericPair.Value;
                }
                else
                {
                    // appendit if a new key and check it's not too big
                    if (theModals.Count >= Constants.maxterms/2)
                    {
                        throw new Exception(string.Format("Mode: too many distinct values encountered: the maximum number of distinct values is {0:#,###}.", Constants.maxterms/2));
                    }
                    else
                    {
                        theModals.Add(genericPair.Key, genericPair.Value);
                    }
                }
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

            // declare max count and return value
            Int64 maxcount = 0;
            double putative = 0.0;

            // Iterate through the dictionary looking for the pair with the max count
            foreach (KeyValuePair<double, Int64> genericPair in theModals)
            {
                // Pick it if
                // 1: It has a larger count OR
                // 2: It has the same count BUT a smaller key
                if ((genericPair.Value > maxcount) || (genericPair.Value == maxcount && genericPair.Key < putative))
                {
                    maxcount = genericPair.Value;
                    putative = genericPair.Key;
                }
            }

            return new SqlDouble(putative);
        }

        // Write the data for transmission back to SQL Server
        public void Write(BinaryWriter w)
        {
            // Write the bar, offset and flag to indicate nulls
            w.Write(bar);
            w.Write(offset);
            w.Write(m_null);

            // Write the count of numbers and then the numbers themselves.
            w.Write((Int32)theModals.Count);
            foreach (double num in theModals.Keys)
            {
                double somenum = num;
                w.Write(somenum);
                // Each key is followed by its Int64 count; Read consumes them in the same pairs.
                w.Write(theModals[somenum]);
            }
        }

        // Read for transmission back to SQL Server
        public void Read(BinaryReader r)
        {
            // Setup the dictionary before reading in the values
            theModals = new Dictionary<double, long>();

            // Read the bar and offset
            bar = r.ReadDouble();
            offset = r.ReadDouble();
            m_null = r.ReadBoolean();

            // Read the number of numbers to be read in, then read the numbers into the dictionary
            int totalNumbers = r.ReadInt32();
            for (int i = 0; i < totalNumbers; i++)
            {
                theModals.Add(r.ReadDouble(), r.ReadInt64());
            }
        }
    }
}

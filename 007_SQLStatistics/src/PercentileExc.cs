using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Every value is stored and serialized; MaxByteSize -1 lifts the fixed size limit.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct PercentileExc : IBinarySerialize
    {

        // Prepare to collect the SQL variable
        private List<double> theNumbers;
        private double percentile;

        // Initialize the app
        public void Init()
        {
            theNumbers = new List<double>();
            percentile = -1.0;
        }

        // Accumulate the numbers, checking check the quartile for out of bounds, being unchanging between records
        public void Accumulate(SqlDouble value, SqlDouble P)
        {
            // First check for nulls
            if (P.IsNull || value.IsNull)
            {
                throw new ArgumentException("PercentileExc: null value encountered - all values must be non-null");
            }

            // Also check for too many items in memory
            if (theNumbers.Count >= Constants.maxterms)
            {
                throw new Exception(string.Format("PercentileExc: too many rows - maximum permitted row count as configured is {0:#,###}.",Constants.maxterms));
            }

            // Accumulate the next data point
            theNumbers.Add(value.Value);

            // Check the quartile
            if (percentile == -1.0 && P.Value >= 0.0 && P.Value <= 100.0)
            {
                // The first time through store away the quartile as a check for subsequent calls
                percentile = P.Value;
            }
            else if (P.Value <= 0.0 || P.Value >= 100.0)
            {
                // Check for valid quartile range - quartile cannot be altered once set (above branch)
                throw new ArgumentOutOfRangeException("PercentileExc: specified percentile must be between 0 and 100");
            }
            else if (P.Value != percentile)
            {
                // Check that the quartile is unchanged between data items within this aggregate
                throw new ArgumentException(string.Format("PercentileExc: specified percentile must be constant between rows (got {0:G} and {1:G}).", percentile, P.Value));
            }
        }

        // Merge this group to another
        public void Merge(PercentileExc Group)
        {
            // Check for excees data
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
            {
                throw new Exception(string.Format("PercentileExc: too many rows - maximum permitted row count is {0:#,###}.",Constants.maxterms));
            }
            else
            {
                // Check that the quartile parameter is unchanged between aggregates
                if (Group.percentile != -1.0 && percentile == -1.0)
                {
                    // The first time through store away the quartile as a check for subsequent calls
                    percentile = Group.percentile;
                }
                else if (Group.percentile != -1.0 && percentile != -1.0 && Group.percentile != percentile)
                {
                    throw new ArgumentException(string.Format("PercentileExc: specified percentile must be constant between rows (got {0:G} and {1:G}).", percentile, Group.percentile));
                }
                else
                {
                    // Ignore the case where we are given a null, leave it as it is prior to the merge.
                }

                // Merge up 
                theNumbers.AddRange(Group.theNumbers);
            }
        }

        // Terminate() and return result
        public SqlDouble Terminate()
        {
            // Check for sufficient data
            if (theNumbers.Count < 3)
            {
                return SqlDouble.Null;
            }
            else
            {
                double thePercentile;

                // First sort the values so the median is now the median
                theNumbers.Sort();

                // Find out how many items in the list and how many are needed to get to the quartile
                int numbersPresent = theNumbers.Count;
                // Exclusive position is p(n+1)/100. With p = 25 and n = 3 it is 1.0.
                double fraccy = percentile * (numbersPresent + 1.0) / 100.0;

                // Is it in range - return a null if not?
                if ((fraccy < 1.0) || (fraccy > numbersPresent))
                {
                    return SqlDouble.Null;
                }

                // so it's in range,now do the calculation
                int numbersRequired = (int)fraccy;
                fraccy -= numbersRequired;
                // When fraccy is 0, the value is read directly. This covers position n, where x[n]
                // would be out of range.
                if (fraccy == 0.0)
                {
                    thePercentile = theNumbers[numbersRequired - 1];
                }
                else
                {
                    thePercentile = theNumbers[numbersRequired - 1] * (1 - fraccy) + theNumbers[numbersRequired] * fraccy;
                }

                return new SqlDouble(thePercentile);
            }
        }

        // Write the data for transmission back to SQL Server
        public void Write(BinaryWriter w)
        {
            // Write the quartile
            w.Write(percentile);

            // Write the count of numbers and then the numbers themselves.
            w.Write((Int32)theNumbers.Count);
            foreach (double num in theNumbers)
            {
                double somenum = num;
                w.Write(somenum);
            }
        }

        // Read for transmission back to SQL Server
        public void Read(BinaryReader r)
        {
            // Setup the list before reading in the values
            theNumbers = new List<double>();

            // Read the quartile
            percentile = r.ReadDouble();

            // Read the number of numbers to be read in, then read the numbers into a list
            int totalNumbers = r.ReadInt32();
            for (int i = 0; i < totalNumbers; i++)
            {
                theNumbers.Add(r.ReadDouble());
            }
        }
    }
}

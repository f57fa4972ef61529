using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Median needs every value, so the whole list is kept and serialized; MaxByteSize -1 lifts the
    /// fixed size limit.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct Median : IBinarySerialize
    {

        // Prepare to collect the SQL variable
        private List<double> theNumbers;

        // Initialize the app
        public void Init()
        {
            theNumbers = new List<double>();
        }

        // Accumulate the numbers
        public void Accumulate(SqlDouble value)
        {
            // First check for nulls
            if (value.IsNull)
            {
                throw new ArgumentException("Median: null value encountered - all values must be non-null");
            }

            // Also check for too many items in memory
            if (theNumbers.Count >= Constants.maxterms)
            {
                throw new Exception(string.Format("Median: too many rows - maximum permitted row count as configured is {0:#,###}.",Constants.maxterms));
            }

            // Accumulate the next data point
            theNumbers.Add(value.Value);
        }

        // Merge this group to another
        public void Merge(Median Group)
        {
            // Checks the combined size before appending, so a merged group never holds more than
            // maxterms values.
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
            {
                throw new Exception(string.Format("Median: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));
            }

            theNumbers.AddRange(Group.theNumbers);
        }

        // Terminate() and return result
        public SqlDouble Terminate()
        {
            // return null if no data provided
            if (theNumbers.Count == 0)
            {
                return SqlDouble.Null;
            }

            // If just one number then just return it as is by convention
            if (theNumbers.Count == 1)
            {
                return (SqlDouble)theNumbers[0];
            }
            else
            {
                double theMedian;

                // First sort the values so the median is now the median
                theNumbers.Sort();

                // Find out how many items in the list
                int numbers = theNumbers.Count;

                // Now if the list is of even length, average the two centre items, else select the central item
                if ((numbers & 0x1) == 0)
                {
                    // Just average the two in the middle if an even number specified
                    theMedian = (theNumbers[numbers / 2] + theNumbers[numbers / 2 - 1]) / 2.0;
                }
                else
                {
                    theMedian = theNumbers[numbers / 2];
                }

                return new SqlDouble(theMedian);
            }
        }

        // Write the data for transmission back to SQL Server
        public void Write(BinaryWriter w)
        {
            // Write the count of numbers and then the numbers themselves.
            w.Write((Int32)theNumbers.Count);
            // Read expects the count first and then exactly that many doubles; keep the two
            // methods in step.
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

            // Read the number of numbers to be read in, then read the numbers into a list
            int totalNumbers = r.ReadInt32();
            for (int i = 0; i < totalNumbers; i++)
            {
                theNumbers.Add(r.ReadDouble());
            }
        }
    }
}

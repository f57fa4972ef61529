using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Keeps every value in memory because the result depends on order, so state size grows with
    /// row count; MaxByteSize -1 lets the serialized list exceed the fixed size limit.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct QuartileInc : IBinarySerialize
    {

        // Prepare to collect the SQL variable
        private List<double> theNumbers;
        /// <summary>
        /// 255 marks "no quartile seen yet"; it lies outside the valid range 0 to 4, so it cannot
        /// clash with a real setting.
        /// </summary>
        private byte quartile;

        // Initialize the app
        public void Init()
        {
            theNumbers = new List<double>();
            quartile = 255;
        }

        // Accumulate the numbers, checking check the quartile for out of bounds, being unchanging between records
        public void Accumulate(SqlDouble value, SqlInt32 Q)
        {
            // First check for nulls
            if (Q.IsNull || value.IsNull)
            {
                throw new ArgumentException("QuartileInc: null value encountered - all values must be non-null");
            }

            // Also check for too many items in memory
            if (theNumbers.Count >= Constants.maxterms)
            {
                // Refusing the row here keeps the list at or under maxterms, the same bound Merge
                // enforces on the combined count.
                throw new Exception(string.Format("QuartileInc: too many rows - maximum permitted row count as configured is {0:#,###}.",Constants.maxterms));
            }

            // Accumulate the next data point
            theNumbers.Add(value.Value);

            // Check thw quartile
            if (quartile == 255 && Q.Value >= 0 && Q.Value <= 4)
            {
                // The first time through store away the quartile as a check for subsequent calls
                quartile = (byte)Q.Value;
            }
            else if (Q.Value < 0 || Q.Value > 4)
            {
                // Check for valid quartile range - quartile cannot be altered once set (above branch)
                throw new ArgumentOutOfRangeException("QuartileInc: specified quartile must be between 0 and 4");
            }
            else if (Q.Value != quartile)
            {
                // Check that the quartile is unchanged between data items within this aggregate
                throw new ArgumentException(string.Format("QuartileInc: specified quartile must be constant between rows (got {0:G} and {1:G}).", quartile, Q.Value));
            }
        }

        // Merge this group to another
        public void Merge(QuartileInc Group)
        {
            // Check for excees data
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
            {
                throw new Exception(string.Format("QuartileInc: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));
            }
            else
            {
                // Check that the quartile parameter is unchanged between aggregates
                if (Group.quartile != 255 && quartile == 255)
                {
                    // The first time through store away the quartile as a check for subsequent calls
                    quartile = Group.quartile;
                }
                else if (Group.quartile != 255 && quartile != 255 && Group.quartile != quartile)
                {
                    // A group still holding 255 has seen no rows, so it is allowed to merge under
                    // any quartile without raising this error.
                    throw new ArgumentException(string.Format("QuartileInc: specified quartile must be constant between rows (got {0:G} and {1:G}).", quartile, Group.quartile));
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
            // return null if no data provided
            if (theNumbers.Count == 0)
            {
                // An empty group yields SQL NULL rather than a number, matching how the built-in
                // aggregates treat no rows.
                return SqlDouble.Null;
            }
            else if (theNumbers.Count == 1)
            {
                // If just one number then just return it as is by convention
                return (SqlDouble)theNumbers[0];
            }
            else
            {
                double theQuartile;

                // First sort the values so the median is now the median
                theNumbers.Sort();

                // Find out how many items in the list and how many are needed to get to the quartile
                int numbersPresent = theNumbers.Count;
                // The cases below index from one, so numbersRequired is a one-based position and
                // numbersRequired - 1 is its list index.
                int numbersRequired;
                double fraccy=0.0;

                // Prepare to interpolate if not directly indexable
                switch (quartile)
                {
                    case 0:
                        // Just return the minimum
                        theQuartile = theNumbers[0];
                        break;
                    case 4:
                        // Just return the maximum
                        theQuartile = theNumbers[numbersPresent - 1];
                        break;
                    case 2:
                        // Do the median, which is easiest of all
                        if ((numbersPresent & 0x1) == 0)
                        {
                            // Just average the two in the middle if an even number specified
                            theQuartile = (theNumbers[numbersPresent / 2] + theNumbers[numbersPresent / 2 - 1]) / 2.0;
                        }
                        else
                        {
                            theQuartile = theNumbers[numbersPresent / 2];
                        }
                        break;
                    case 1:
                        // Do the first quartile
                        numbersRequired = (numbersPresent + 3) / 4;
                        fraccy = (((numbersPresent + 3.0) / 4.0) - numbersRequired);
                        // Inclusive position is (n+3)/4. With n = 6 it is 2.25, so numbersRequired
                        // = 2, fraccy = 0.25 and the result is 0.75*x[1] + 0.25*x[2]. For n >= 2
                        // numbersRequired stays below n, so x[numbersRequired] is in range.
                        theQuartile = theNumbers[numbersRequired - 1] * (1 - fraccy) + theNumbers[numbersRequired] * fraccy;
                        break;
                    case 3:
                        // Do the third quartile
                        numbersRequired = (3 * numbersPresent + 1) / 4;
                        fraccy = ((3.0 * numbersPresent + 1.0) / 4.0) - numbersRequired;
                        // Inclusive position is (3n+1)/4. With n = 6 it is 4.75, so the result is
                        // 0.25*x[3] + 0.75*x[4]. When fraccy is 0 the second term is multiplied by
                        // zero, yet it is still read, and for n >= 2 that index stays in range.
                        theQuartile = theNumbers[numbersRequired - 1] * (1 - fraccy) + theNumbers[numbersRequired] * fraccy;
                        break;

                    default:
                        // Error couldn't happen if parameter range checking is enabled, but just in case.
                        theQuartile = 0.0;
                        break;
                }

                return new SqlDouble(theQuartile);
            }
        }

        // Write the data for transmission back to SQL Server
        public void Write(BinaryWriter w)
        {
            // Write the quartile
            w.Write(quartile);

            // Write the count of numbers and then the numbers themselves.
            w.Write((Int32)theNumbers.Count);
            // Write and Read must keep the same field order (quartile, count, values), or
            // deserialized state will be misread.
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
            quartile = r.ReadByte();

            // Read the number of numbers to be read in, then read the numbers into a list
            int totalNumbers = r.ReadInt32();
            for (int i = 0; i < totalNumbers; i++)
            {
                theNumbers.Add(r.ReadDouble());
            }
        }
    }
}

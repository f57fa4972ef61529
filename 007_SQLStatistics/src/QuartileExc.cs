using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Stores every value for the same reason as QuartileInc; MaxByteSize -1 allows unbounded
    /// serialized state.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct QuartileExc : IBinarySerialize
    {

        // Prepare to collect the SQL variable
        private List<double> theNumbers;
        /// <summary>
        /// 255 means "not yet set". Note that the first-row branch below accepts 0 to 4, while
        /// later rows accept only 1 to 3.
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
                throw new ArgumentException("QuartileExc: null value encountered - all values must be non-null");
            }

            // Also check for too many items in memory
            if (theNumbers.Count >= Constants.maxterms)
            {
                throw new Exception(string.Format("QuartileExc: too many rows - maximum permitted row count as configured is {0:#,###}.",Constants.maxterms));
            }

            // Accumulate the next data point
            theNumbers.Add(value.Value);

            // Check thw quartile
            if (quartile == 255 && Q.Value >= 0 && Q.Value <= 4)
            {
                // The first time through store away the quartile as a check for subsequent calls
                quartile = (byte)Q.Value;
            }
            else if (Q.Value < 1 || Q.Value > 3)
            {
                // Check for valid quartile range - quartile cannot be altered once set (above branch)
                throw new ArgumentOutOfRangeException("QuartileExc: specified quartile must be between 1 and 3");
            }
            else if (Q.Value != quartile)
            {
                // Check that the quartile is unchanged between data items within this aggregate
                throw new ArgumentException(string.Format("QuartileExc: specified quartile must be constant between rows (got {0:G} and {1:G}).", quartile, Q.Value));
            }
        }

        // Merge this group to another
        public void Merge(QuartileExc Group)
        {
            // Check for excees data
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
            {
                throw new Exception(string.Format("QuartileExc: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));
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
                    throw new ArgumentException(string.Format("QuartileExc: specified quartile must be constant between rows (got {0:G} and {1:G}).", quartile, Group.quartile));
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

            // First check N
            // return null if insufficient data provided
            if (theNumbers.Count < 3)
            {
                // Fewer than three values gives SQL NULL, because the exclusive positions
                // 0.25(n+1) and 0.75(n+1) need n >= 3 to fall between the first and last rank.
                return SqlDouble.Null;
            }
            else
            {
                double theQuartile;

                // First sort the values so the median is now the median
                theNumbers.Sort();

                // Find out how many items in the list and how many are needed to get to the quartile
                int numbersPresent = theNumbers.Count;
                int numbersRequired;
                double fraccy = 0.0;

                // Prepare to interpolate if not directly indexable
                switch (quartile)
                {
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
                        fraccy = 0.25 * (numbersPresent + 1);
                        numbersRequired = (int)fraccy;
                        fraccy -= numbersRequired;
                        // Exclusive position is 0.25(n+1). With n = 3 it is 1.0, so fraccy is 0
                        // and the result is x[0]; the term x[1]*0 is still read, which needs n >=
                        // 2.
                        theQuartile = theNumbers[numbersRequired - 1] * (1 - fraccy) + theNumbers[numbersRequired] * fraccy;
                        break;
                    case 3:
                        // Do the third quartile
                        fraccy = 0.75 * (numbersPresent + 1);
                        numbersRequired = (int)fraccy;
                        fraccy -= numbersRequired;
                        // When the position is whole, the value is taken directly so that
                        // x[numbersRequired] is never read. With n = 3 the position is 3.0, and
                        // x[3] would be past the end.
                        if (fraccy == 0.0)
                        {
                            theQuartile = theNumbers[numbersRequired - 1];
                        }
                        else
                        {
                            // With n = 6 the position is 5.25, giving 0.75*x[4] + 0.25*x[5].
                            theQuartile = theNumbers[numbersRequired - 1] * (1 - fraccy) + theNumbers[numbersRequired] * fraccy;
                        }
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

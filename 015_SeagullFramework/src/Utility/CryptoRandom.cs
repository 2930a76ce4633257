using System;
using System.Security.Cryptography;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Implements a real random number generator which returns completely unpredictable values.
    /// Implements most of the System.Random methods in a similar way.
    /// </summary>
    public class CryptoRandom
    {
        private byte[] _randomBytes;
        private int _index;
        private RNGCryptoServiceProvider _cryptoServiceProvider;

        /// <summary>
        /// Initialises a new instance of CryptoRandom.
        /// Pregenerates a buffer of random bytes.
        /// </summary>
        public CryptoRandom()
        {
            // 80 bytes covers twenty 4-byte integers before the buffer must be refilled.
            _randomBytes = new byte[80];
            _cryptoServiceProvider = new RNGCryptoServiceProvider();
            _cryptoServiceProvider.GetBytes(_randomBytes);
            _index = 0;
        }

        /// <summary>
        /// Checks if there are enough bytes in the buffer to supply the needs of the next request.
        /// Creates a new buffer if required.
        /// </summary>
        /// <param name="size">Size of the next request in bytes.</param>
        private void CheckBuffer(int size)
        {
            // A request that does not fit in the unused tail discards those bytes and refills the
            // whole buffer; e.g. at index 78 a 4-byte request refills and starts at 0.
            if ((this._index + size) > this._randomBytes.Length)
            {
                this._cryptoServiceProvider.GetBytes(this._randomBytes);
                this._index = 0;
            }
        }

        /// <summary>
        /// Returns a random boolean value.
        /// </summary>
        /// <returns>A boolean value.</returns>
        public bool NextBool()
        {
            // Uses the low bit of a 4-byte draw, so each bool consumes four buffer bytes.
            int rnd = this.Next() & 0x1;
            return rnd != 0;
        }

        /// <summary>
        /// Returns a random byte of data.
        /// </summary>
        public byte NextByte()
        {
            this.CheckBuffer(1);

            return this._randomBytes[this._index++];
        }

        /// <summary>
        /// Returns a nonnegative random number.
        /// </summary>
        /// <returns>A 32-bit signed integer greater than or equal to zero and less than or equal to Int32.MaxValue.
        /// </returns>
        public Int32 Next()
        {
            this.CheckBuffer(4);

            Int32 val = BitConverter.ToInt32(this._randomBytes, this._index);
            this._index += 4;

            // Int32.MinValue has no positive counterpart, so it maps to zero. Both 5 and -5 map
            // to 5, and zero and Int32.MinValue map to zero, so all results are equally likely.
            return val == Int32.MinValue ? 0 : Math.Abs(val);
        }

        /// <summary>
        /// Returns a nonnegative random number less than the specified maximum.
        /// </summary>
        /// <param name="maxValue">The exclusive upper bound of the random number to be generated, 
        /// maxValue must be greater than or equal to zero.
        /// </param>
        /// <returns>A 32-bit signed integer greater than or equal to zero, and less than maxValue;
        /// that is, the range of return values includes zero but not maxValue. 
        /// </returns>
        public Int32 Next(
            Int32 maxValue)
        {
            // Zero returns zero instead of dividing by zero; a negative maxValue gives a result in
            // (maxValue, 0].
            if (maxValue == 0)
            {
                return 0;
            }

            // Modulo gives a slight bias toward small values when maxValue does not divide the
            // range evenly.
            return this.Next() % maxValue;
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="minValue">The inclusive lower bound of the random number returned.</param>
        /// <param name="maxValue">The exclusive upper bound of the random number returned. maxValue 
        /// must be greater than or equal to minValue.
        /// </param>
        /// <returns>A 32-bit signed integer greater than or equal to minValue and less than maxValue; 
        /// that is, the range of return values includes minValue but not maxValue. If minValue equals 
        /// maxValue, minValue is returned</returns>
        public Int32 Next(
            Int32 minValue,
            Int32 maxValue)
        {
            // The subtraction can overflow when the bounds are far apart, e.g. minValue -2 billion
            // and maxValue 2 billion give a negative diff, so minValue is returned.
            Int32 diff = maxValue - minValue;
            if (diff <= 0)
            {
                return minValue;
            }

            // With minValue 10 and maxValue 15, diff is 5 and the result is 10 to 14.
            return (Next() % diff) + minValue;
        }

        /// <summary>
        /// Returns a random floating-point number.
        /// </summary>
        /// <returns>A double-precision floating point number greater than or equal to 0.0 and less than or equal to 1.0.</returns>
        public double NextDouble()
        {
            // Divides by Int32.MaxValue, so 1.0 is a possible result, unlike
            // System.Random.NextDouble.
            return (double)this.Next() / Int32.MaxValue;
        }
    }
}

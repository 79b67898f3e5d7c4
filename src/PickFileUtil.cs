/*
 * Packs a signed decimal pick into one 32-bit word and unpacks it again: the magnitude is scaled
 * by a caller-supplied multiplier, rounded and kept in the low 27 bits, while the top three bits
 * record whether the pick is set, auto-picked and negative. The flag setters and getters each
 * touch one bit and leave the rest of the word alone. SetValue always raises the set flag, so
 * GetValue can tell an empty word from a stored zero and returns NaN for the empty one. The same
 * multiplier must be used to store and to read a value.
 */
using System;
using System.Linq;

/** Utilities for handling pick data from PickFiles.

	Pick data is stored in a 4 byte word.  Bits 29-31 are used for flags and
	bits 0-26 for pick values.  Picks are stored as a +/- value by shifting the
	decimal point 4 places to to the right (multiplying by eg. 10,000). */

static class PickFileUtil
{
    #region Constants for handling 4 byte pick word

    /// <summary>
    /// 27 bits wide, so the largest storable magnitude is 134217727 scaled units; larger products
    /// lose their high bits to this mask.
    /// </summary>
    private static uint kValueMask = 0x07FFFFFF;
    private static uint kIsSetMask = 0x80000000;
    private static uint kIsAutoPickMask = 0x40000000;
    private static uint kIsNegativeMask = 0x20000000;

    private static uint kNumZHiBit = 0x10000000;
    private static uint kNumZLoBit = 0x08000000;
    private static uint kNumZLoBitOffset = 27;

    private static uint kNotValueMask = ~kValueMask;
    private static uint kNotIsNegativeMask = ~kIsNegativeMask;
    private static uint kNotIsAutoPickMask = ~kIsAutoPickMask;
    private static uint kNotIsSetMask = ~kIsSetMask;	// Not used for passed values

    #endregion

    #region Managed functions


    /** Set the SetBit of a pick value word.

	  @param word The 4 byte pick value to be set.
	  @param state Bool value of the SetBit.
	*/
    public static void SetIsSetBit(ref uint word, Boolean state)
    {
        if (state)
            word |= kIsSetMask;
        else
            word &= ~kIsSetMask;
    }

    /** Return the SetBit of a pick value word.

	  @param word A 4 byte pick value.
	  @return True if the pick is set, false if not.
	*/
    public static Boolean GetIsSetBit(uint word)
    {
        return ((word & kIsSetMask) == kIsSetMask);
    }

    /** Set the AutoPickBit of a pick value word.

	  @param word The 4 byte pick value to be set.
	  @param state Bool value of the AutoPickBit.
	*/
    public static void SetIsAutoPickBit(ref uint word, Boolean state)
    {
        if (state)
            word |= kIsAutoPickMask;
        else
            word &= ~kIsAutoPickMask;
    }

    /** Return the AutoPickBit of a pick value word.

	  @param word A 4 byte pick value.
	  @return True if the pick is auto picked, false if not.
	*/
    public static Boolean GetIsAutoPickBit(uint word)
    {
        return ((word & kIsAutoPickMask) == kIsAutoPickMask);
    }

    /** Set the IsNegativeBit of a pick value word.

	  @param word The 4 byte pick value to be set.
	  @param state Bool value of the NegativeBit.
	*/
    public static void SetIsNegativeBit(ref uint word, Boolean state)
    {
        if (state)
            word |= kIsNegativeMask;
        else
            word &= ~kIsNegativeMask;
    }

    /** Return the IsNegativeBit of a pick value word.

	  @param word A 4 byte pick value.
	  @return True if the pick is negative, false if not.
	*/
    public static Boolean GetIsNegativeBit(uint word)
    {
        return ((word & kIsNegativeMask) == kIsNegativeMask);
    }

    /** Set the pick value and SetBit of a pick file 4 byte pick value word.

	  @param word A 4 byte pick value.
	  @param value The pick to add to the value word.
	  @param multiplier Miltiplier to shift the decimal point to the right.
	*/
    public static void SetValue(ref uint word, float value, Int64 multiplier)
    {
        // NaN clears the whole word, flags included, and GetValue reads such a word back as NaN.
        if (float.IsNaN(value))
        {
            word = 0;
            return;
        }
        else
        {
            // Clears the old magnitude and sign but keeps the auto-pick flag, so storing a new
            // value does not change how the pick was made.
            word &= ~kValueMask;
            word &= ~kIsNegativeMask;

            // The sign is kept in its own bit and the magnitude is made positive, so rounding
            // below is symmetric; -0.0 is not below zero and is stored without the negative bit.
            if (value < 0.0)
            {
                word |= kIsNegativeMask;
                value = -value;
            }

            // Adds 0.5 and truncates, rounding the magnitude half up: -1.23456 with multiplier
            // 10000 gives 12345.6 + 0.5 = 12346.1, stored as 12346 with the negative bit.
            uint number = (UInt32)(0.5 + (value * multiplier));
            // The mask keeps an oversized result out of the flag bits, so it wraps within the
            // value field instead.
            word |= kIsSetMask | (kValueMask & number);
        }
    }

    /** Set the pick value, SetBit and AutoPickBit of a pick file 4 byte pick value
	  word.

	  @param word A 4 byte pick value.
	  @param value The pick to add to the value word.
	  @param multiplier Miltiplier to shift the decimal point to the right.
	  @param isAutopicked Whether the pick is autopicked or not.
	*/
    public static void SetValue(ref uint word, float value, Int64 multiplier, bool isAutopicked)
    {
        if (float.IsNaN(value))
        {
            word = 0;
            return;
        }


        word &= ~kValueMask;
        word &= ~kIsNegativeMask;

        if (value < 0.0)
        {
            word |= kIsNegativeMask;
            value = -value;
        }

        uint number = (UInt32)(0.5 + (value * multiplier));
        word |= kIsSetMask | (kValueMask & number);
        // Unlike the three-argument overload, this one also sets or clears the auto-pick flag.
        word = isAutopicked ? (word |= kIsAutoPickMask) : (word &= ~kIsAutoPickMask);

    }

    /** Return the pick value from a pick file 4 byte pick value word.

	  @param word A 4 byte pick value.
	  @param multiplier Miltiplier to shift the decimal point to the left.
	  @return Floating point field value.
	*/
    public static float GetValue(uint word, Int64 multiplier)
    {
        // A word without the set flag, including 0, reads as NaN whatever its other bits hold.
        if (!GetIsSetBit(word))
            return float.NaN;

        uint value = (word & kValueMask);
        // Continuing the example, 12346 / 10000 gives 1.2346, negated below to -1.2346.
        float fvalue = (float)value / multiplier;
        if ((word & kIsNegativeMask) == kIsNegativeMask)
            fvalue = -fvalue;

        return fvalue;
    }

    #endregion
}

/*
 * Wraps each .NET primitive in a small mutable struct holding one private field, which Value and
 * the constructor expose. Implicit operators convert both ways, so a wrapper can be assigned from
 * a literal and used wherever the primitive is expected: tys32Int n = 5; int m = n + 1 gives 6.
 * ToString formats through Convert.ToString. A default-constructed wrapper holds the primitive's
 * default, which is false, '\0' or 0.
 */
using System;

namespace CoreFrameworkLibrary
{
    #region Primitives

    /// <summary>
    /// Wraps bool; ToString gives "True" or "False".
    /// </summary>
    public struct tyBoolean
    {
        private bool f_Data;
        /// <summary>
        /// Value can be set, but a struct is copied on assignment and when passed by value, so
        /// setting Value on a copy leaves the original unchanged; this holds for every wrapper
        /// here.
        /// </summary>
        public bool Value
        {
            get
            {
                return this.f_Data;
            }
            set
            {
                this.f_Data = value;
            }
        }
        public tyBoolean(bool piValue)
        {
            this.f_Data = piValue;
        }

        /// <summary>
        /// Lets a plain bool be assigned or passed where a tyBoolean is expected, as in tyBoolean b
        /// = true.
        /// </summary>
        public static implicit operator tyBoolean(bool piValue)
        {
            return new tyBoolean(piValue);
        }

        public static implicit operator bool(tyBoolean pi_Obj)
        {
            return pi_Obj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(this.f_Data);
        }
    }

    /// <summary>
    /// Wraps char; ToString gives the one-character string.
    /// </summary>
    public struct tyChar
    {
        private char f_Data;
        public char Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tyChar(char piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tyChar(char piValue)
        {
            return new tyChar(piValue);
        }

        public static implicit operator char(tyChar tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }
    }

    /// <summary>
    /// Wraps sbyte, whose range is -128 to 127.
    /// </summary>
    public struct tySByte
    {
        private sbyte f_Data;
        public sbyte Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tySByte(sbyte piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tySByte(sbyte piValue)
        {
            return new tySByte(piValue);
        }

        public static implicit operator sbyte(tySByte tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }
    }

    /// <summary>
    /// Wraps byte, whose range is 0 to 255.
    /// </summary>
    public struct tyByte
    {
        private byte f_Data;
        public byte Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tyByte(byte piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tyByte(byte piValue)
        {
            return new tyByte(piValue);
        }

        public static implicit operator byte(tyByte tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }
    }

    /// <summary>
    /// Wraps a signed 16-bit short, whose range is -32768 to 32767.
    /// </summary>
    public struct tys16Int
    {
        private short f_Data;
        public short Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tys16Int(short piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tys16Int(short piValue)
        {
            return new tys16Int(piValue);
        }

        public static implicit operator short(tys16Int tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }
    }

    /// <summary>
    /// Wraps an unsigned 16-bit value, whose range is 0 to 65535.
    /// </summary>
    public struct tyus16Int
    {
        private UInt16 f_Data;
        public UInt16 Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tyus16Int(UInt16 piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tyus16Int(UInt16 piValue)
        {
            return new tyus16Int(piValue);
        }

        public static implicit operator UInt16(tyus16Int tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }
    }

    /// <summary>
    /// Wraps a signed 32-bit int.
    /// </summary>
    public struct tys32Int
    {
        private Int32 f_Data;
        public Int32 Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tys32Int(Int32 piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tys32Int(int piValue)
        {
            return new tys32Int(piValue);
        }

        public static implicit operator int(tys32Int tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }

    }

    /// <summary>
    /// Wraps an unsigned 32-bit value and, unlike the other wrappers, also converts implicitly to
    /// int.
    /// </summary>
    public struct tyus32Int
    {
        private UInt32 f_Data;
        public UInt32 Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tyus32Int(UInt32 piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tyus32Int(uint piValue)
        {
            return new tyus32Int(piValue);
        }

        /// <summary>
        /// The checked cast throws OverflowException for any Value above int.MaxValue: 2147483647
        /// converts, but 2147483648 throws, so this implicit conversion can fail at run time.
        /// </summary>
        public static implicit operator int(tyus32Int pivalue)
        {
            return checked((int)pivalue.Value);
        }

        /// <summary>
        /// Unlike the int conversion, this one cannot fail.
        /// </summary>
        public static implicit operator uint(tyus32Int tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }

    }

    /// <summary>
    /// Wraps a signed 64-bit long, and can also be built implicitly from a string.
    /// </summary>
    public struct tys64Int
    {
        private long f_Data;
        public long Value
        {
            get
            {
                return f_Data;
            }

            set
            {
                f_Data = value;
            }
        }

        public tys64Int(long piValue)
        {
            f_Data = piValue;
        }

        public static implicit operator tys64Int(System.Int64 piValue)
        {
            return new tys64Int(piValue);
        }

        /// <summary>
        /// Parses with Convert.ToInt64 under the current culture. "42" gives 42 and a null string
        /// gives 0; non-numeric text throws FormatException, and a value beyond the long range
        /// throws OverflowException.
        /// </summary>
        public static implicit operator tys64Int(string piValue)
        {
            return new tys64Int(Convert.ToInt64(piValue));
        }

        public static implicit operator Int64(tys64Int tyObj)
        {
            return tyObj.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(f_Data);
        }
    }
    #endregion
}

/*
 * Turns boolean and null checks into AssertionFailed exceptions carrying the given message;
 * Assigned tests for null and throws only when asked to.
 */
using System;

namespace CoreFrameworkLibrary
{
    public class AssertionFailed : System.Exception
    {
        public AssertionFailed(String Error) : base(Error)
        {

        }
    }

    public static class Assertion
    {
        /// <summary>
        /// Returns true whenever it returns at all, because a false condition throws.
        /// </summary>
        public static bool Check(bool Condition,string ErrorMessage="")
        {
            if (!Condition)
                throw new AssertionFailed(ErrorMessage);
            return Condition;
        }
        public static bool Check(object Obj,string ErrorMessage="")
        {
            return Check( Obj != null ,ErrorMessage);
        }
        /// <summary>
        /// With raiseexception false a null object gives false instead of throwing.
        /// </summary>
        public static bool Assigned(object obj , bool raiseexception=false)
        {
            if (raiseexception)
            {
                return Check(obj != null, "Object is not assigned");
            }
            else
            {
                return obj != null;
            }
        }

    }
}

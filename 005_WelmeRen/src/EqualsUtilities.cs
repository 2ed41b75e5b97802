using System;

namespace WelmeRen
{
    /// <summary>
    /// Common utiliites to make implementing Equals simpler and safer
    /// </summary>
    public static class EqualsUtilities
    {
        #region Public Static Functions

        /// <summary>
        /// Implements the basic steps of equals given an non-null object and a non-null this
        /// </summary>
        /// <typeparam name="T">The type of *this*. Must be an IEquatible type</typeparam>
        /// <param name="t">The *this* object</param>
        /// <param name="obj">The object to check against (cast T in client)</param>
        /// <returns>True if both are the same con and equal contents</returns>
        public static bool IsEqual<T>(T t, object obj) where T : IEquatable<T>
        {
            // Callers pass their own this, so only obj can be null.
            if (obj == null)
            {
                //T can't be null at this point
                return false;
            }
            else if (t.GetType() != obj.GetType())
            {
                // Requiring the exact runtime type keeps Equals symmetric: a derived instance
                // never equals a base instance, whichever side calls.
                return false;
            }

            // The cast cannot fail because both runtime types match.
            return t.Equals((T)obj);
        }


        /// <summary>
        /// Compares two objects that are IEquable and where == is undefined
        /// Note: In client, ensure this is not called in Equals() as you will have mutual recursion
        /// </summary>
        public static bool OperatorEquals<T>(T left, T right) where T : IEquatable<T>
        {
            // ReferenceEquals is used so no overloaded == is called, which would recurse if that
            // operator forwards here. A boxed value type is never null here.
            bool bLeftIsNull = Object.ReferenceEquals(left, null);
            bool bRightIsNull = Object.ReferenceEquals(right, null);

            if (bLeftIsNull && bRightIsNull)
            {
                return true;
            }
            else if (bLeftIsNull || bRightIsNull)
            {
                return false;
            }

            return left.Equals(right);
        }

        #endregion Public Static Functions
    }

} // namespace WelmeRen

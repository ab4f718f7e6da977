/*
 * Provides four fixed uppercase command strings for call actions as compile-time constants.
 */
namespace mcms
{
    #region Using directives

    using System;

    #endregion

    public static class PhoneCallCommand
    {
        #region Constants

        /// <summary>
        /// Const values are inlined into referencing code, so changing one requires recompiling
        /// those callers.
        /// </summary>
        public const String dial = "DIAL";
        public const String hold = "HOLD";
        public const String retrieve = "RETRIEVE";
        public const String answer = "ANSWER";

        #endregion
    }
}

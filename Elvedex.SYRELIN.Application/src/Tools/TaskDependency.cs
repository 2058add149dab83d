/*
 * Parses a dependency text such as "3FS+2" into a predecessor number, an optional two-letter type
 * and an optional signed lag, and writes it back in the same compact form. Spaces are removed
 * before matching. Text that does not match leaves PredecessorIndex 0, Type null and Lag 0, so
 * ToString then returns an empty string.
 */
using System;
using System.Text.RegularExpressions;

namespace Elvedex.SYRELIN.Application.Tools
{
    public class TaskDependency
    {
        /// <summary>
        /// Group 1 is the predecessor digits, group 2 a two-character type, and group 3 a signed
        /// lag. For example, "12 SS -4" becomes "12SS-4", giving 12, "SS" and -4.
        /// </summary>
        private const string TASK_DEPENDENCY_PATTERN = @"^(\d+)([F|S]{2,2})?([\+|-]\d+)?$";

        public TaskDependency(string pattern)
        {
            pattern = pattern.Replace(" ", string.Empty);
            var m = Regex.Match(pattern, TASK_DEPENDENCY_PATTERN);
            if (!m.Success)
            {
                return;
            }
            int predecessorIndex;
            // Digits too large for an int fail TryParse and leave PredecessorIndex at 0.
            if (Int32.TryParse(m.Groups[1].Value, out predecessorIndex))
                PredecessorIndex = predecessorIndex;

            Type = m.Groups[2].Value;

            Lag = 0;

            int lag;
            if (Int32.TryParse(m.Groups[3].Value, out lag))
            {
                Lag = lag;
            }
        }

        public int PredecessorIndex { get; set; }

        public string Type { get; set; }

        public int Lag { get; set; }

        public override string ToString()
        {
            // A zero or negative predecessor renders as an empty string.
            if (PredecessorIndex <= 0)
                return string.Empty;
            return PredecessorIndex.ToString() + Type + DisplayLag(Lag);
        }

        /// <summary>
        /// A positive lag gets an explicit "+", a negative one keeps its "-", and zero is omitted;
        /// for example, 2 becomes "+2".
        /// </summary>
        private static string DisplayLag(int value)
        {
            if (value > 0)
            {
                return "+" + value; 
            }
            if (value != 0)
            {
                return value.ToString();                
            }
            return string.Empty;
        }
    }
}

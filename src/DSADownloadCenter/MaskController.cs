using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DSADownloadCenter
{
    /// <summary>
    /// Functions to work with version display and detection masks
    /// </summary>
    public class MaskController
    {
        /// <summary>
        /// Checks if the passed in string uses correct mask syntax.
        /// Must have at least on of each character, cannot start or end with '.', and cannot have more than one group of 'O'
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public bool IsValidMask(String mask)
        {
            // A valid mask uses only O, X and '.', contains each of them, and keeps every O in one
            // dot-joined run. "X.O.O.X" passes; "O.X.O" fails because its O segments form two
            // runs.
            if (String.IsNullOrWhiteSpace(mask))
            {
                return false;
            }

            if (mask.StartsWith(".") || mask.EndsWith("."))
            {
                return false;
            }

            if (!mask.Contains('O') ||
                !mask.Contains('X') ||
                !mask.Contains('.'))
            {
                return false;
            }

            // Only allow the characters 'O', 'X', and '.'.
            if (mask.Replace("O", "").Replace("X", "").Replace(".", "").Length > 0)
            {
                return false;
            }

            // Mask cannot contain the same character twice in a row.
            if (mask.Contains("OO") || mask.Contains("..") || mask.Contains("XX"))
            {
                return false;
            }

            // Mask can only have one O that is not followed by .O.
            if (Regex.Matches(mask, "O(\\.O)*").Count != 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that the passed in string is one or more digits separated by periods and with nothing but spaces before and after it.
        /// This is used to validate the incoming version strings are as expected, and also to validate a mask before it is applied.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool IsValidInput(String input)
        {
            if(input == null)
            {
                return false;
            }

            // Accepts " 10.0.1 " but rejects "1..2", "1." and the empty string.
            Regex regex = new Regex("^ *[\\d]+(?:\\.[\\d]+)* *$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// Applies the passed in mask for version comparing purposes.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="mask"></param>
        /// <param name="overrideValidMaskCheck">Skip the check if the mask is valid</param>
        /// <returns></returns>
        public int[] ApplyMaskForComparison(String input, String mask, bool overrideValidMaskCheck = false)
        {
            if (!IsValidInput(input))
            {
                return null;
            }

            // With the override, the mask is used unchecked, so it must still be non-null.
            if(!overrideValidMaskCheck && !IsValidMask(mask))
            {
                return null;
            }

            // Order matters: O is wrapped in the notMasked group before ConvertMaskCharsToRegex
            // turns every O into a digit pattern. The group name contains no O, X or '.', so the
            // second step leaves it intact.
            String regexMask = ConvertOToRegex(mask);
            regexMask = ConvertMaskCharsToRegex(regexMask);
            // The pattern is bounded by start, end or a space, so the input must have exactly as
            // many dot-separated parts as the mask. "1.2.3" against "X.O" finds no match.
            var matches = Regex.Matches(input, regexMask);
            if (matches.Count < 1)
            {
                return null;
            }

            var result = matches[0].Groups["notMasked"].Captures.Cast<Capture>().Select(o => Convert.ToInt32(o.Value)).ToArray();
            return result;
        }

        /// <summary>
        /// Replace each part of the input that is marked with X in the mask by the replacement value.
        /// For example:<br></br>
        /// String input = "1.0000.101.5361"<br></br>
        /// var displayedVersion = ApplyMaskForDisplay(input, "X.O.X.O");<br></br>
        /// Then displayedVersion = "x.0000.x.5361"<br></br>
        /// </summary>
        /// <param name="input"></param>
        /// <param name="mask"></param>
        /// <param name="replacement">The value to replace the masked characters with</param>
        /// <returns></returns>
        public String ApplyMaskForDisplay(String input, String mask, String replacement = "x")
        {
            if (!IsValidInput(input))
            {
                return null;
            }
            if (!IsValidMask(mask))
            {
                return null;
            }

            // Wraps each X that follows a dot in the mask group. A leading X has no dot before it,
            // so it is wrapped separately below.
            String regexMask = mask.Replace(".X", "(.)(?<mask>X)");
            // Special case to handle the one case when this doesn't work
            if(regexMask.StartsWith("X"))
            {
                regexMask = "(?<mask>X)" + regexMask.Substring(1);
            }

            regexMask = ConvertOToRegex(regexMask);
            regexMask = ConvertMaskCharsToRegex(regexMask);
            var matches = Regex.Matches(input, regexMask);
            if (matches.Count < 1)
            {
                return null;
            }

            var regex = new Regex(regexMask);
            var maskedVersion = regex.Replace(input, match => ReplaceNamedGroup(input, "mask", replacement, match), (mask.Length - mask.Replace("X", "").Length));
            return maskedVersion;
        }

        /// <summary>
        /// Convert the mask O to a regex group. If there are multiple O they get concatenated.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        private static string ConvertOToRegex(string mask)
        {
            return mask.Replace("O", "(?<notMasked>O)");
        }

        /// <summary>
        /// Convert the O, X, and Period characters to the appropriate regex characters.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        private static string ConvertMaskCharsToRegex(string mask)
        {
            mask = mask.Replace("O", "[\\d]+").Replace(".", "\\.").Replace("X", "[\\d]+");
            return "(?:^| )" + mask + "(?:$| )";
        }

        // Replace each capture of the specified group within the match by the specified replacement string
        // and return the resulting text of the match.
        private static String ReplaceNamedGroup(String input, String groupName, String replacement, Match match)
        {
            StringBuilder sb = new StringBuilder(input);
            var matchIndex = match.Index;
            var matchLength = match.Length;

            // Captures are replaced from last to first so that each earlier capture's index stays
            // valid when later text changes length. matchLength tracks the rebuilt match's length,
            // and the two removals after the loop cut that match back out of the full input.
            var captures = match.Groups[groupName].Captures.OfType<Capture>().OrderByDescending(c => c.Index);
            foreach (Capture capture in captures)
            {
                matchLength += replacement.Length - capture.Length;
                sb.Remove(capture.Index, capture.Length);
                sb.Insert(capture.Index, replacement);
            }

            var matchEnd = matchIndex + matchLength;
            sb.Remove(matchEnd, sb.Length - matchEnd);
            sb.Remove(0, matchIndex);
            return sb.ToString();
        }
    }
}

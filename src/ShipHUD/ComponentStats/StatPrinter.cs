/*
 * Builds the rich-text stats panel for a component, optionally compared with another.
 * PrintStatsFor writes a title, then one line per stat taken from me's ComponentStats plus any
 * extras. Optional stats that neither side has are skipped. With a comparison, each line shows the
 * other component's value followed, in parentheses, by me's value, a coloured difference, a grade
 * change, or a '+'/'-' marker when only one side has a value. Differences are other minus me, and
 * MoreIsBetter decides whether a positive difference gets the positive colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityExtensions;

namespace LORVEVEX.ShipHUD.ComponentStats
{
    public static class StatPrinter
    {
        public static string PrintStatsFor(IHasComponentStats me,
                                           IHasComponentStats other = null,
                                           IEnumerable<ComponentToPrint> additionalStats = null,
                                           bool skipTitle = false)
        {
            // With only other given, it is printed on its own with its title, and additionalStats
            // and skipTitle are ignored.
            if (me == null && other != null)
            {
                return StatPrinter.PrintStatsFor(other, null, null, false);
            }

            return (skipTitle ? "" : RenderComponentName(me, other))
                   + me.ComponentStats
                       .Concat(additionalStats ?? emptyList)
                       .Where(s => ShouldRenderStat(s, me, other))
                       .Select(s => RenderStat(s, me, other))
                       .Aggregate("", (a, b) => a + b);
        }
        
        private static List<ComponentToPrint> emptyList = new List<ComponentToPrint>();

        private static bool ShouldRenderStat(ComponentToPrint ctp, IHasComponentStats me, IHasComponentStats other)
        {
            if (!ctp.Optional)
                return true;

            var meOpt = ctp.PropertyGetter(me) as Optional<object>;
            // An optional stat is rendered only when at least one side has a value.
            var otherOpt = other == null ? Optional<object>.Empty : ctp.PropertyGetter(other) as Optional<object>;
            
            return meOpt.HasValue || otherOpt.HasValue;
        }

        private static string RenderStat(ComponentToPrint ctp,
                                         IHasComponentStats me,
                                         IHasComponentStats other)
        {
            if (other == null)
            {
                return ctp.Label + ": " + RenderStatValue(me, ctp) + "\n";
            }
            // Example: me 10 and other 12 with a comparer gives "Label: 12 (+2)", in the positive
            // colour when more is better.
            return ctp.Label + ": " + RenderStatValue(other, ctp)
                   + " " + (ctp.Comparer == null 
                        ? "(" + RenderStatValue(me, ctp) + ")"
                        : "(" + RenderStatDifference(ctp, me, other) + ")") + "\n"; 
        }

        private static string RenderStatValue(IHasComponentStats component, ComponentToPrint ctp)
        {
            var value = GetStatValue(component, ctp);

            if (!value.HasValue)
                return "-";
            if (ctp.GradingFunction != null)
                return ctp.GradingFunction(component);
            return ctp.Formatter?.Invoke(value.Value) ?? value.Value.ToString();
        }

        private static Optional<object> GetStatValue(IHasComponentStats component, ComponentToPrint ctp)
        {
            var value = ctp.PropertyGetter(component);

            if (ctp.Optional)
            {
                return value as Optional<object>;
            }
            return Optional<object>.Of(value);
        }

        private static string RenderStatDifference(ComponentToPrint ctp, IHasComponentStats me, IHasComponentStats other)
        {
            var meVal = GetStatValue(me, ctp);
            var otherVal = GetStatValue(other, ctp);

            // When exactly one side has the value, the line shows that value with a sign. With
            // MoreIsBetter, a value only on other shows as a green '+' and a value only on me as a
            // red '-'. MoreIsBetter false swaps both the signs and the colours.
            if (!meVal.HasValue || !otherVal.HasValue)
            {
                var active = meVal.HasValue && !otherVal.HasValue;
                var positive = otherVal.HasValue && !meVal.HasValue;
                return ((ctp.MoreIsBetter ? positive : active)
                    ? TextFormatter.BeginPositiveColor + "+"
                    : TextFormatter.BeginNegativeColor + "-")
                       + RenderStatValue(active ? me : other, ctp) + "</color>";
            }
            
            // Comparer returns other minus me, so a positive delta means other has more.
            var delta = ctp.Comparer(meVal.Value, otherVal.Value);

            if (ctp.GradingFunction != null)
            {
                var grade = ctp.GradingFunction(me);
                var otherGrade = ctp.GradingFunction(other);
                // Compare subtracts list positions, so me at C and other at A gives 2. That result
                // takes the positive colour, with me's grade as the text. Equal grades fall back
                // to the raw delta to show "slightly better" or "slightly worse".
                var result = GradeComparer.Compare(grade, otherGrade);
                if (result == 0 && delta.isNearZero())
                    return "no change";
                var resultText = result == 0
                    ? (delta > 0f ? "slightly better" : "slightly worse")
                    : grade;
                var color = result == 0
                    ? (delta > 0f ? TextFormatter.BeginPositiveColor : TextFormatter.BeginNegativeColor)
                    : (result > 0 ? TextFormatter.BeginPositiveColor : TextFormatter.BeginNegativeColor);

                return color + resultText + "</color>";
            }

            if (delta.isNearZero())
                return "no change";

            // Example with MoreIsBetter false: me 5 and other 3 give a delta of -2, shown as "-2"
            // in the positive colour.
            var sign = (ctp.MoreIsBetter ? delta > 0f : delta < 0f)
                ? TextFormatter.BeginPositiveColor
                : TextFormatter.BeginNegativeColor;
            var plus = delta > 0f ? "+" : "";
            var text = ctp.Formatter != null ? ctp.Formatter(delta) : delta.ToString();
            
            return sign + plus + text + "</color>";
        }

        private static string RenderComponentName(IHasComponentStats me, IHasComponentStats other)
        {
            var name = other != null
                ? other.StatComponentName + " (compared to " + me.StatComponentName + ")"
                : me.StatComponentName ?? "";

            return name + "\n\n";
        }

        private static class GradeComparer
        {
            private static readonly List<string> OrderedGrades = new List<string>
            {
                "A+",
                "A",
                "B",
                "C",
                "D",
                "E",
                "F",
                "F-",
            };
            
            public static int Compare(string x, string y)
            {
                // A grade missing from the list gets index -1 and so ranks ahead of A+.
                return OrderedGrades.IndexOf(x) - OrderedGrades.IndexOf(y);
            }
        }
        
    }
}

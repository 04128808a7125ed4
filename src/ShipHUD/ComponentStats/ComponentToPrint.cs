/*
 * Describes one stat row for the stats text: a label, a getter that pulls the value from a
 * component, and optional grading, formatting and comparison. StatPrinter reads these to render a
 * value. When two components are compared, it shows either the other's raw value or a coloured
 * difference built from Comparer.
 */
using System;
using JetBrains.Annotations;

namespace LORVEVEX.ShipHUD.ComponentStats
{
    public class ComponentToPrint
    {
        /// <summary>
        /// Comparers return b minus a, so comparing 3 with 5 gives 2. Unboxing requires the getter
        /// to return exactly a boxed float or int; otherwise the cast throws.
        /// </summary>
        public static readonly Func<object, object, float> FloatComparer = (a, b) => (float)b - (float)a;
        public static readonly Func<object, object, float> IntComparer = (a, b) => (int)b - (int)a;

        public ComponentToPrint(string label, 
                                Func<IHasComponentStats, object> propertyGetter,
                                Func<IHasComponentStats, string> gradingFunc = null,
                                bool moreIsBetter = true,
                                bool optional = false,
                                Func<object, string> formatter = null, 
                                Func<object, object, float> comparer = null)
        {
            // Optional stats are read as Optional<object> and cannot also be graded, so that
            // combination is rejected.
            if (gradingFunc != null && optional)
                throw new InvalidOperationException("graded optional stats are not implemented yet.");
            
            Label = label;
            PropertyGetter = propertyGetter;
            GradingFunction = gradingFunc;
            MoreIsBetter = moreIsBetter;
            Formatter = formatter;
            Comparer = comparer;
            Optional = optional;
        }

        public Func<IHasComponentStats, object> PropertyGetter { get; }
        public bool MoreIsBetter { get; }
        public bool Optional { get; }
        public string Label { get; }
        [CanBeNull]
        public Func<IHasComponentStats, string> GradingFunction { get; }
        [CanBeNull]
        public Func<object, string> Formatter { get; }
        [CanBeNull]
        public Func<object, object, float> Comparer { get; }

        public static ComponentToPrint FloatValue(string label,
                                                   Func<IHasComponentStats, object> propertyGetter,
                                                   Func<IHasComponentStats, string> gradingFunc = null,
                                                   bool moreIsBetter = true,
                                                   bool optional = false,
                                                   Func<object, string> formatter = null)
        {
            // Same as the constructor with FloatComparer set, so the stat shows a numeric
            // difference when compared.
            return new ComponentToPrint(label, propertyGetter, gradingFunc: gradingFunc, moreIsBetter: moreIsBetter,
                optional: optional, formatter: formatter, comparer: FloatComparer);
        }
    }
}

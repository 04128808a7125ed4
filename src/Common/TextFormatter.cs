/*
 * Turns raw numbers into display strings for the UI. Each Func property takes a boxed value and
 * returns it with a unit. The SI ones go through FormatSiFloatValue, which converts to base units,
 * picks a k/M/m/µ style prefix and chooses whole or one-decimal precision. Prices get Unity
 * rich-text color tags, chosen from the player's money or an Affordability value and closed with
 * END_COLOR.
 */
using System;
using System.Text;
using LORVEVEX.OuterSpace;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.Common {
    public static class TextFormatter {
        public static readonly string BeginPositiveColor = "<color=" + POSITIVE_COLOR + ">";
        public static readonly string BeginNegativeColor = "<color=" + NEGATIVE_COLOR + ">";
        public static readonly string BeginWarningColor = "<color=" + WARNING_COLOR + ">";
        private static readonly string[] SiScaleUpwards = {"", "k", "M", "G", "T"};
        private static readonly string[] SiScaleDownwards = {"", "m", "µ", "n", "p"}; // there's a µ character for the Greek letter "mu" here

        private const string POSITIVE_COLOR = "green";
        private const string NEGATIVE_COLOR = "maroon";
        private const string WARNING_COLOR = "yellow";
        public const string END_COLOR = "</color>";

        public static Func<object, string> Rounding => v => string.Format("{0:N0}", v);
        public static Func<object, string> Seconds => v => string.Format("{0:N1}s", v);
        public static Func<object, string> PerSecond => v => string.Format("{0:N1}/s", v);
        /// <summary>
        /// Formatters that call SkipDecimalIfPossible or FormatSiFloatValue cast their argument to
        /// float, so they need a boxed float; a boxed int or double throws InvalidCastException.
        /// </summary>
        public static Func<object, string> HitPoints => v => SkipDecimalIfPossible(v) + "hp";
        [UsedImplicitly]
        public static Func<object, string> HitPointsPerSecond => v => HitPoints(v) + "/s";

        /// <summary>
        /// Values are in tons. Below 1 t the magnitude is handed to Kilograms in kilograms, e.g.
        /// 0.5 becomes 500 kg, which Kilograms turns into 500,000 g and rescales to "500kg".
        /// </summary>
        public static Func<object, string> Tons => v =>
            FormatSiFloatValue(v, 1f, "t", rescale: true, lesserScale: Kilograms);

        public static Func<object, string> Kilograms => v =>
            FormatSiFloatValue(v, 1000f, "g");

        /// <summary>
        /// Inputs are in kilo-units. Multiplying by 1000 gives base units before rescaling, so 2.5
        /// becomes 2500 J and is shown as "2.5kJ".
        /// </summary>
        public static Func<object, string> KiloJoules => v => FormatSiFloatValue(v, 1000, "J");
        public static Func<object, string> KiloWatts => v => FormatSiFloatValue(v, 1000, "W");
        public static Func<object, string> KiloNewtons => v => FormatSiFloatValue(v, 1000, "N");

        [UsedImplicitly]
        public static Func<object, string> DegreesPerSecond => v => string.Format("{0:N0}°/s", v);

        public static Func<object, string> LitersPerSecond => v => SkipDecimalIfPossible(v) + "l/s";

        /// <summary>
        /// Takes liters per second and multiplies by 3600 without rescaling, so 0.5 shows as
        /// "1,800l/h" with the current culture's digit grouping.
        /// </summary>
        public static Func<object, string> LitersPerHour => v => FormatSiFloatValue(v, 60 * 60, "l/h", rescale: false);

        private static string SkipDecimalIfPossible(object v) {
            // Keeps one decimal only when the tenths digit survives rounding: 2.04 gives 20 and
            // prints "2", while 2.3 gives 23 and prints "2.3".
            return Mathf.RoundToInt(10F * (float) v) % 10 == 0 ? string.Format("{0:N0}", v) : string.Format("{0:N1}", v);
        }

        private static string FormatSiFloatValue(object value, float valueMultiplier, string unit,
            string color = null, bool rescale = true, Func<object, string> lesserScale = null) {
            var number = (float) value * valueMultiplier;

            // The sign is split off so that scaling works on the magnitude; it is added back as a
            // leading minus.
            var numberSign = Mathf.Sign(number);
            number = Mathf.Abs(number);
            var scaleFactorIndex = 0;
            
            var scaleLabel = "";

            if (rescale && number != 0) {
                if (number < 1) {
                    if (lesserScale != null) {
                        return lesserScale(number * 1000);
                    }

                    // Multiplies by 1000 per prefix step until the value is above 0.01, e.g. 0.005
                    // W becomes 5 with prefix m and is shown as "5.0mW".
                    while (number <= 0.01 && scaleFactorIndex < SiScaleDownwards.Length) {
                        number *= 1000.0F;
                        ++scaleFactorIndex;
                    }
                    scaleLabel = SiScaleDownwards[scaleFactorIndex];
                } else {
                    while (number > 1000 && scaleFactorIndex < SiScaleUpwards.Length) {
                        number /= 1000.0F;
                        ++scaleFactorIndex;
                    }
                    scaleLabel = SiScaleUpwards[scaleFactorIndex];
                }
            }

            var result = new StringBuilder();
            if (color != null) {
                result.Append("<color=" + color + ">");
            }

            var sign = numberSign < 0F ? "-" : "";
            // Magnitudes of 10 or more print without decimals, smaller ones with one.
            var numberStr = number >= 10
                ? string.Format("{0:N0}", number)
                : string.Format("{0:N1}", number);
            var unitStr = number == 0 ? "" : unit;
            result.Append(sign + numberStr + scaleLabel + unitStr);

            if (color != null) {
                result.Append(END_COLOR);
            }

            return result.ToString();
        }

        public static string FormatPrice(int price, int playerMoney) {
            // Green when the player can pay exactly the price or more, maroon otherwise.
            return (price <= playerMoney ? BeginPositiveColor : BeginNegativeColor) + FormatPriceValue(price) + END_COLOR;
        }

        public static string FormatPrice(int price, global::LORVEVEX.OuterSpace.Affordability affordability) {
            return GetColorFromAffordability(affordability) + FormatPriceValue(price) + END_COLOR;
        }

        public static string FormatPriceValue(int priceValue) {
            // A zero price prints as a dash instead of 0cr.
            return priceValue == 0 ? "-" : string.Format("{0:N0}cr.", priceValue);
        }

        private static string GetColorFromAffordability(Affordability affordability) {
            switch (affordability) {
                case Affordability.CanAfford:
                    return BeginPositiveColor;
                case Affordability.CannotAfford:
                    return BeginNegativeColor;
                case Affordability.CanAffordOnlyWithTradeIn:
                    return BeginWarningColor;
                default:
                    // Any Affordability value outside these three cases throws.
                    throw new InvalidOperationException($"affordability value {affordability} not supported");
            }
        }
    }
}

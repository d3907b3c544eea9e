/*
 * Spells a number in Ukrainian words, optionally as hryvnias and kopecks. NumberToString splits
 * the integer part into three-digit groups from the lowest up. Str spells each group with the
 * right grammatical gender and adds the rank word. Case picks the one, few or many form of that
 * rank word. The word arrays are shared tables indexed by digit values.
 */
using System;
using System.Text;


namespace ComponentsCommon.Utility
{
    public static class NumberToWordsConverter
    {
        private static readonly string[] hunds = new[]
    {
        "",
        "сто ",
        "двісті ",
        "триста ",
        "чотириста ",
        "п'ятсот ",
        "шістсот ",
        "сімсот ",
        "вісімсот ",
        "дев'ятсот "
    };
        private static readonly string[] tens = new[]
    {
        "",
        "десять ",
        "двадцять ",
        "тридцять ",
        "сорок ",
        "п'ятдесят ",
        "шістдесят ",
        "сімдесят ",
        "вісімдесят ",
        "дев'яносто "
    };
        /// <summary>
        /// Masculine words for 0 to 19. Index 0 is empty, so a zero digit adds nothing.
        /// </summary>
        private static readonly string[] frac20 = new[]
    {
        "",
        "один ",
        "два ",
        "три ",
        "чотири ",
        "п'ять ",
        "шість ",
        "сім ",
        "вісім ",
        "дев'ять ",
        "десять ",
        "одинадцять ",
        "дванадцять ",
        "тринадцять ",
        "чотирнадцять ",
        "п'ятнадцять ",
        "шістнадцять ",
        "сімнадцять ",
        "вісімнадцять ",
        "дев'ятнадцять "
    };
        /// <summary>
        /// Three forms for each rank, used for one, for two to four, and for five or more. The
        /// ranks run in groups of three from thousand upward, and the last entry is the word for
        /// minus.
        /// </summary>
        private static readonly string[] rank = new[]
    {
        "тисяча ",
        "тисячі ",
        "тисяч ",

        "мільйон ",
        "мільйона ",
        "мільйонів ",

        "мільярд ",
        "мільярда ",
        "мільярдів ",

        "трильйон ",
        "трильйона ",
        "трильйонів ",

        "трилиард ",
        "трилиарда ",
        "трилиардів ",

        "мінус "
    };

        /// <summary>
        /// Конвертация чисел в слова
        /// </summary>
        /// <param name="val">Число</param>
        /// <param name="male">Род - true мужской,false - женский</param>
        /// <param name="digit">Разрядность дробной части - 0 для целых</param>
        /// <param name="money"> если true то выводятся слова валюты, если false то нет</param>
        /// <returns>Число прописью</returns>
        public static string NumberToString(double val, bool male, int digit, bool money = false)
        {
            var sb = new StringBuilder();
            var minus = false;

            if (val < 0)
            {
                val = -val;
                minus = true;
            }

            // fracVal holds the whole value as a decimal and intVal truncates it. fracInt is the
            // fractional part scaled by 10^digit and truncated, e.g. 1234.56 with digit 2 gives
            // 56.
            var fracVal = Convert.ToDecimal(val);
            var intVal = (long)val;
            var fracInt = (long)((intVal == 0) ? fracVal * Convert.ToDecimal(Math.Pow(10, digit)) : (fracVal - intVal) * Convert.ToDecimal(Math.Pow(10, digit)));
            try
            {
                // Zero is spelled out here because Str returns nothing for a group equal to 0.
                if (intVal == 0)
                    sb.Append("нуль ");

                if (intVal % 1000 != 0)
                    sb.Append(Str(intVal, male, "", "", ""));

                intVal /= 1000;
                // Each higher group is inserted in front of the text built so far. Thousands pass
                // false because тисяча is feminine, which gives 'одна тисяча'; millions and higher
                // ranks are masculine.
                sb.Insert(0, Str(intVal, false, rank[0], rank[1], rank[2]));
                intVal /= 1000;
                sb.Insert(0, Str(intVal, true, rank[3], rank[4], rank[5]));
                intVal /= 1000;
                sb.Insert(0, Str(intVal, true, rank[6], rank[7], rank[8]));
                intVal /= 1000;
                sb.Insert(0, Str(intVal, true, rank[9], rank[10], rank[11]));
                intVal /= 1000;
                sb.Insert(0, Str(intVal, true, rank[12], rank[13], rank[14]));
                if (minus)
                    sb.Insert(0, rank[15]);

                if (digit > 0)
                {
                    // Removes the trailing space before the currency word or the comma is added.
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(money ? " грн" : ",");
                    var format = " ";
                    for (var k = 0; k < digit; k++)
                        format += "0";

                    format += " ";
                    // For digit 2 the format is ' 00 ', which pads the fraction to two places with
                    // a space on each side. Example: 1234.56 with money set gives 'Одна тисяча
                    // двісті тридцять чотири грн 56 коп.'.
                    sb.Append(fracInt.ToString(format));


                    if (money)
                        sb.Append("коп.");
                }
                // Capitalises the first letter. Any exception thrown while building the text makes
                // the method return an empty string.
                sb[0] = char.ToUpper(sb[0]);
                return sb.ToString().Trim();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string Str(long val, bool male, string one, string two, string five)
        {
            // Works on a copy of frac20 so that the feminine forms set below never change the
            // shared table.
            var words = (string[])frac20.Clone();
            // Only the lowest three digits are spelled; the caller divides by 1000 between groups.
            var n = val % 1000;
            if (n == 0)
                return "";

            if (n < 0)
                throw new ArgumentOutOfRangeException("val", "Параметр не може бути негативним");

            if (!male)
            {
                words[1] = "одна ";
                words[2] = "дві ";
            }

            var sb = new StringBuilder(hunds[n / 100]);
            // Below 20 one word covers the rest, e.g. 13 gives тринадцять. Otherwise the tens word
            // comes first and then the units word, e.g. 45 gives сорок п'ять.
            if (n % 100 < 20)
            {
                sb.Append(words[n % 100]);
            }
            else
            {
                sb.Append(tens[(n % 100) / 10]);
                sb.Append(words[n % 10]);
            }
            sb.Append(Case(n, one, two, five));
            return sb.ToString();
        }

        private static string Case(long val, string one, string two, string five)
        {
            // Above 20 the last digit decides: 21 gives the one form and 34 the two form. Up to 20
            // the value mod 20 is used, so 11-19 and 20 get the five form.
            long n = ((val % 100) > 20) ? val % 10 : val % 20;
            switch (n)
            {
                case 1:
                    {
                        return one;
                    }

                case 2:
                case 3:
                case 4:
                    {
                        return two;
                    }

                default:
                    {
                        return five;
                    }
            }
        }
    }
}

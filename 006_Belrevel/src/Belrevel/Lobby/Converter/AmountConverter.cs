/*
 * Turns raw amounts into display strings in one of two modes, points or currency, and every getter
 * branches on the single mutable isShowCurrency flag. The constructor fixes the scaling factors,
 * format strings and lock. Switch flips the mode unless the lock was set. In currency mode a value
 * is multiplied by pointRate and currencyDenom, and otherwise by pointDenom. The result is
 * formatted with that mode's format string, so GetDenom and GetFormat report the same factor and
 * format that ToAmountDisplay applies. Because the flag changes at run time, later calls may not
 * match earlier ones.
 */
using System;

namespace Belrevel.Lobby.Converter
{
    public class AmountConverter
    {
        /// <summary>
        /// When true, Switch does nothing and the display mode stays at the constructor's
        /// isShowCurrency.
        /// </summary>
        private readonly bool lockSwitch;
        private readonly decimal pointDenom;
        private readonly decimal currencyDenom;
        private readonly decimal pointRate;
        private readonly string pointFormat;
        private readonly string currencyFormat;
        private readonly string currencyDisplay;
        /// <summary>
        /// This is the only field that changes after construction. Switch toggles it and every
        /// other member reads it.
        /// </summary>
        private bool isShowCurrency;
        public AmountConverter(bool lockSwitch, bool isShowCurrency, decimal pointDenom, decimal currencyDenom, string currencyDisplay, decimal pointRate, string pointFormat, string currencyFormat)
        {
            this.lockSwitch = lockSwitch;
            this.isShowCurrency = isShowCurrency;
            this.pointDenom = pointDenom;
            this.currencyDenom = currencyDenom;
            this.currencyDisplay = currencyDisplay;
            this.pointRate = pointRate;
            this.pointFormat = pointFormat;
            this.currencyFormat = currencyFormat;
        }

        public void Switch()
        {
            if(!lockSwitch)
            {
                this.isShowCurrency = !this.isShowCurrency;
            }
        }

        public string GetCurrencySymbol()
        {
            if (this.isShowCurrency)
            {
                return this.currencyDisplay;
            }
            return "POINT";
        }

        public string GetTransferChangeType(bool isFree)
        {
            var result = string.Empty;
            if (this.isShowCurrency)
            {
                if (isFree)
                {
                    result = "Free Credit";
                }
                else
                {
                    result = "Credit";
                }
            }
            else
            {
                if (isFree)
                {
                    result = "Free Point";
                }
                else
                {
                    result = "Point";
                }
            }
            return result;
        }

        public decimal GetDenom()
        {
            if (this.isShowCurrency)
            {
                // This is the same factor ToAmountDisplay applies in currency mode; for example,
                // pointRate 0.5 and currencyDenom 2 give 1.
                return this.pointRate * this.currencyDenom; 
            }
            return this.pointDenom;
        }

        public string GetFormat()
        {
            if (this.isShowCurrency)
            {
                return this.currencyFormat;
            }
            return this.pointFormat;
        }

        public bool IsShowCurrency()
        {
            return isShowCurrency;
        }

        public string ToAmountDisplay(decimal value)
        {
            if (this.isShowCurrency)
            {
                // Example: value 10, pointRate 0.5 and currencyDenom 2 give 10, which is then
                // formatted with currencyFormat.
                value = value * this.pointRate * this.currencyDenom;
                return value.ToString(this.currencyFormat);
            }
            value = value * this.pointDenom;
            return value.ToString(this.pointFormat);
        }

        public string ToTransferDisplay(decimal value)
        {
            var result = ToAmountDisplay(value);
            if (this.isShowCurrency)
            {
                // Only currency mode gets the currencyDisplay prefix and a space; for example,
                // display "X" and amount "10" give "X 10".
                return $"{this.currencyDisplay} {result}";
            }
            return result;
        }
    }
}

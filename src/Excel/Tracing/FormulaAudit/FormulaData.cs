/*
 * Hands out argument names in order, one per GetNextArgument call. With no names given, every call
 * returns "argument". Past the end of the list it either returns "argument" or, when repeatAfter
 * is set, loops back to that 1-based position and numbers the repeated names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxreLio.Excel.Tracing.FormulaAudit
{
    internal class FormulaData : List<string>
    {
        private const string _defaultArgName = "argument";
        private int _currentArg = 0;
        private bool _isDefaultFormula = false;
        /// <summary>
        /// This is the 1-based position where the repeating block starts; -1 turns repetition off.
        /// </summary>
        private int _repeatAfter = -1;
        private int _repeatCounter = 1;

        internal FormulaData(int repeatAfter, params string[] arguments)
        {
            if (arguments != null && arguments.Length > 0)
            {
                this.AddRange(arguments);
            }
            else
            {
                this._isDefaultFormula = true;
            }

            this._repeatAfter = repeatAfter;
        }

        /// <summary>
        /// Copies only the names and the repeat position. The counters start over, so the copy
        /// restarts from the first argument.
        /// </summary>
        internal FormulaData(FormulaData copy)
        {
            this._repeatAfter = copy._repeatAfter;
            this.AddRange(copy);
        }

        internal FormulaData()
        {
        }

        internal FormulaData Copy()
        {
            return new FormulaData(this);
        }

        internal string GetNextArgument()
        {
            if (this._isDefaultFormula)
            {
                return _defaultArgName;
            }
            else
            {
                _currentArg++;
                // With names a, b, c and repeatAfter 2, the calls return a, b1, c1. Past c the
                // position wraps to 2 and the counter becomes 2, giving b2, c2.
                if (this._repeatAfter > -1 && _currentArg >= this._repeatAfter && _currentArg > this.Count)
                {
                    _currentArg = this._repeatAfter;
                    _repeatCounter++;
                }
                
                string argumentName;
                if (_currentArg <= this.Count && _currentArg >= 1)
                {
                    argumentName = this[_currentArg - 1];
                }
                else
                {
                    return _defaultArgName;
                }

                // Names from the repeat position on carry the round number; names before it stay
                // plain.
                if (this._repeatAfter > -1 && _currentArg >= this._repeatAfter)
                {
                    argumentName += string.Format("{0}", _repeatCounter);
                }

                return argumentName;
            }
        }
    }
}

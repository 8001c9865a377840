/*
 * Implements a spreadsheet cell that holds a double, either stored directly or computed by the
 * formula inherited from Cell. Formula results are cached by cell id in the active ContentModule.
 * RawData yields the number and Data yields it formatted by DataFormat or by a custom format
 * string. Data's setter parses input back into the stored double, switches the formula off and
 * records the cell in the module's modified-cells table; Restore undoes that. The arithmetic,
 * comparison and conversion operators read RawData from each cell operand, so a formula cell
 * evaluates whenever its value is not cached.
 */
namespace LorviVio.ContentLoader {
	using System;

	[System.Runtime.InteropServices.ComVisible(false)]
	public class DoubleCell : Cell {
		/// <summary>
		/// orgData keeps the value given at construction so that Restore can return to it, while
		/// cellData is the current value. For the DateTime format cellData holds DateTime ticks,
		/// and for Currency it holds the entered value divided by ExchangeRate.
		/// </summary>
		private double orgData, cellData;
		private DataFormat format;
		/// <summary>
		/// Number of decimals that Format adds in the Number and Percent formats when the value has
		/// a fractional part; 0 in the Number format turns on the automatic precision rules
		/// instead.
		/// </summary>
		private int precision;
		/// <summary>
		/// When not null, this replaces the computed format string, but only in the Number format.
		/// </summary>
		private string customFormat = null;

		public DataFormat NumberFormat {
			get{
				return format;
			}
		}

		/// <summary>
		/// Highly unlikely that people should use this property,
		/// but it's here if needed.
		/// </summary>
		internal double Number {
			get{
				return cellData;
			}
			set {
				cellData = value;
			}
		}

		/// <summary>
		/// Used by the operators below to build result cells that carry only a number.
		/// </summary>
		internal DoubleCell() : base() {}

		public DoubleCell(double val) : base() {
			this.cellData = val;
		}
		/// <param name="name">Cell name</param>
		/// <param name="worksheet">Worksheet name</param>
		/// <param name="fmt">Output format</param>
		public DoubleCell(string name, string worksheet, int col, int row, DataFormat fmt, int prec) : base(name, worksheet, col, row, true) {
			cellData = orgData = 0;
			this.format = fmt;
			this.precision = prec;
		}

		public DoubleCell(string name, double data, string worksheet, int col, int row, DataFormat fmt, int prec) : base(name, worksheet, col, row, false) {
			cellData = orgData = data;
			this.format = fmt;
			this.precision = prec;
		}

		public DoubleCell(string name, string worksheet, int col, int row, string numberFormat) : base(name, worksheet, col, row, true) {
			cellData = orgData = 0;
			this.customFormat = numberFormat;
		}

		public DoubleCell(string name, double data, string worksheet, int col, int row, string numberFormat) : base(name, worksheet, col, row, false) {
			cellData = orgData = data;
			this.customFormat = numberFormat;
		}

		public override object Data {
			get {
				return Format(RawData);
			}
			set {
				// The input is parsed with the active culture, then with the default culture if
				// that throws. If both parses fail the exception escapes before any field or flag
				// changes. Format rebuilds the date from the stored ticks.
				if(format == DataFormat.DateTime) {
					try {
						cellData = DateTime.Parse(value.ToString(), ContentModule.ActiveModule.Culture.DateTimeFormat).Ticks;
					} catch(Exception) {
						cellData = DateTime.Parse(value.ToString(), ContentModule.ActiveModule.DefaultCulture.DateTimeFormat).Ticks;
					}
				} else {
					if(value.GetType() == typeof(string)) {
						bool origWasPercent = false;
						string val = (string) value;
						// A "%" anywhere marks the input as a percentage, and the currency symbol
						// and "%" are removed before parsing. In the Percent format "12.5%" stores
						// 0.125, which shows again as "12.5%" with precision 1, whereas plain
						// "12.5" stores 12.5, i.e. 1250 percent. In other formats the "%" is only
						// removed.
						if(val.IndexOf("%") != -1) {
							origWasPercent = true;
						}
						val = val.Replace(CurrencySymbol, "");
						val = val.Replace("%", "");
						
						cellData = Convert.ToDouble(val, ContentModule.ActiveModule.Culture.NumberFormat);
						
						if(origWasPercent && format == DataFormat.Percent) {
							cellData = cellData / 100;
						}
					} else {
						cellData = Convert.ToDouble(value, ContentModule.ActiveModule.Culture.NumberFormat);
					}
				}
				// Format multiplies by ExchangeRate again, so with a rate of 2, entering 10 stores
				// 5 and shows 10.00 with the currency symbol.
				if(format == DataFormat.Currency) {
					cellData = cellData / ExchangeRate;
				}
				// A typed value replaces the formula. The cell is added to ModifiedCells under its
				// id only if it is not already there, so editing it twice leaves one entry.
				useFormula = false;
				modified = true;
				ContentModule.Modified = true;
				if(ContentModule.ActiveModule.ModifiedCells[id] == null) {
					ContentModule.ActiveModule.ModifiedCells.Add(id, this);
				}
			}
		}

		public override object RawData {
			get{
				object retVal = null;
				// A cached value wins. Otherwise Formula() runs, and a null result throws. A Cell
				// result is resolved through its own RawData, which may evaluate another formula.
				// Only double results are cached, so results of other types are recomputed on
				// every read.
				if(useFormula) {
					object cachedValue = ContentModule.ActiveModule.GetCached(Id);
					if(cachedValue != null) {
						retVal = cachedValue;
					} else {
						object formulaData = null;
						formulaData = Formula();
						
						if(formulaData == null) {
							throw new Exception("Cell, " + Id + ", returned null from it's formula.");
						}
						if(formulaData.GetType().IsSubclassOf(typeof(Cell))) {
							retVal = ((Cell) formulaData).RawData;
						} else {
							retVal = formulaData;
						}
						
						if(retVal is double) {
							ContentModule.ActiveModule.Cache(Id, Convert.ToDouble(retVal));
						}
					}
				} else {
					retVal = cellData;
				}
				return retVal;
			}
			set{
				Data = value;
			}
		}

		/// <summary>
		/// Data that is not a double, such as a non-numeric formula result, is shown with ToString.
		/// A format not handled below yields an empty string. FormatException and OverflowException
		/// fall back to d.ToString(), after any scaling already applied to d.
		/// </summary>
		protected override string Format(object data) {
			string retVal = "";
			if(data is double) {
				double d = Convert.ToDouble(data);
				string fmtString = "#,##0.";
				try {
					if(format == DataFormat.Currency) {
						d = d * ExchangeRate;
						// Values under 50 in absolute value get two decimals and larger ones none,
						// with "- " placed before the symbol for negatives. At a rate of 1, -12.5
						// gives "- " + symbol + "12.50", and 1234.4 gives symbol + "1,234".
						if(Math.Abs(d) < 50) {
							fmtString = "#,##0.00";
						}
						// Currency data is less important for accuracy than any other format
						retVal = (d < 0 ? "- " : "") + CurrencySymbol + Convert.ToDouble(Math.Abs(d)).ToString(fmtString);
					} else if(format == DataFormat.Number) {
						fmtString = "#0.";
						if(customFormat == null) {
							double absVal = Math.Abs(d);
							// Automatic rules: zero shows as "0". With precision 0, values below 1
							// keep two significant digits (0.01234 → "0.012"), fractional values
							// from 1 to 10 keep one decimal (3.14159 → "3.1"), and other values
							// round to a whole number without group separators (1234.56 → "1235").
							if(absVal == 0) {
								fmtString = "#0";
							} else if(precision == 0) {
								// This is where smart precision numbers need to be determined
								// based on the data pulled into the cell.
								if(absVal > 0 && absVal < 1) {
									// display 2 significant digits
									fmtString = "g2";
								} else if(absVal >= 1 && absVal < 10) {
									// display the original value ignoring the decimal
									if(absVal % Math.Floor(absVal) != 0) {
										fmtString = "#0.0";
									}
								}
							} else {
								// With a positive precision, only values with a fraction get that
								// many decimals: with precision 2, 12.3 → "12.30", while 12 stays
								// "12".
								if(absVal % Math.Floor(absVal) != 0) {
									for(int i = 0; i < precision; i++) {
										fmtString += "0";
									}
								}
							}
						} else {
							fmtString = customFormat;
						}
						retVal = d.ToString(fmtString);
					} else if(format == DataFormat.Percent) {
						// 0.25 shows as "25%", and 0.125 with precision 1 as "12.5%".
						// Convert.ToInt32 throws OverflowException once the scaled value leaves
						// the int range, and the catch then returns the scaled number without "%".
						d = d * 100;
						// Let the percentages be handled like decimal numbers
						if(d - Convert.ToInt32(d) != 0) {
							for(int i = 0; i < precision; i++) {
								fmtString += "0";
							}
						}
						retVal = d.ToString(fmtString) + "%";
					} else if(format == DataFormat.DateTime) {
						// The stored ticks become a DateTime, shown as a short date in the current
						// thread culture.
						DateTime date = new DateTime(Convert.ToInt64(d));
						retVal = date.ToShortDateString();
					}
				} catch(FormatException) {
					retVal = d.ToString();
				} catch(OverflowException) {
					retVal = d.ToString();
				}
			} else {
				retVal = data.ToString();
			}
			return retVal;
		}

		/// <summary>
		/// Only a modified cell is touched. A plain DoubleCell returns to its constructor value,
		/// while a subclass switches its formula back on. The module is flagged as modified because
		/// restoring is itself a change, and the cell leaves ModifiedCells.
		/// </summary>
		public override void Restore() {
			if(Modified) {
				if(GetType() == typeof(DoubleCell)) {
					cellData = orgData;
					modified = false;
				} else {
					useFormula = true;
					modified = false;
				}
				ContentModule.Modified = true;
				if(ContentModule.ActiveModule.ModifiedCells[id] != null) {
					ContentModule.ActiveModule.ModifiedCells.Remove(id);
				}
			}
		}

		public override string ToString() {
			// Uses the invariant culture, so the decimal separator is always "."; the cast throws
			// InvalidCastException if a formula yields something other than a double.
			return ((double) this.RawData).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		public override bool Equals(object obj) {
			bool retVal = false;
			if(obj is DoubleCell) {
				DoubleCell dCell = obj as DoubleCell;
				retVal = Convert.ToDouble(dCell.RawData) == Convert.ToDouble(this.RawData);
			} else {
				try {
					retVal = (obj != null && Convert.ToDouble(obj) == (double) this.RawData);
				} catch(FormatException) {} catch(InvalidCastException) {}
			}
			return retVal;
		}

		public override int GetHashCode() {
			return base.GetHashCode ();
		}

		public static implicit operator double(DoubleCell a) {
			return Convert.ToDouble(a.RawData);
		}
		
		public static implicit operator int(DoubleCell a) {
			// Convert.ToInt32 rounds to the nearest integer and sends ties to the even one, so 2.5
			// becomes 2 and 3.5 becomes 4.
			return Convert.ToInt32(a.RawData);
		}

		public static explicit operator bool(DoubleCell a) {
			// Any nonzero value, including NaN, is true.
			return Convert.ToDouble(a.RawData) != 0;
		}

		/// <summary>
		/// Each arithmetic operator returns a new cell holding only the number, with no name,
		/// format or formula, and leaves its operands unchanged. Division by a zero cell follows
		/// double rules and gives infinity or NaN instead of throwing.
		/// </summary>
		public static DoubleCell operator +(DoubleCell a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) + Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator +(DoubleCell a, int b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) + b;
			return retVal;
		}

		public static DoubleCell operator +(DoubleCell a, double b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) + b;
			return retVal;
		}

		public static DoubleCell operator +(int a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(b.RawData) + a;
			return retVal;
		}

		public static DoubleCell operator +(double a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(b.RawData) + a;
			return retVal;
		}

		public static DoubleCell operator -(DoubleCell a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) - Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator -(DoubleCell a, int b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) - b;
			return retVal;
		}

		public static DoubleCell operator -(DoubleCell a, double b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) - b;
			return retVal;
		}

		public static DoubleCell operator -(int a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = a - Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator -(double a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = a - Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator *(DoubleCell a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) * Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator *(DoubleCell a, int b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) * b;
			return retVal;
		}

		public static DoubleCell operator *(DoubleCell a, double b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) * b;
			return retVal;
		}

		public static DoubleCell operator *(int a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(b.RawData) * a;
			return retVal;
		}

		public static DoubleCell operator *(double a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(b.RawData) * a;
			return retVal;
		}

		public static DoubleCell operator /(DoubleCell a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) / Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator /(DoubleCell a, int b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) / b;
			return retVal;
		}

		public static DoubleCell operator /(DoubleCell a, double b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) / b;
			return retVal;
		}

		public static DoubleCell operator /(int a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = a / Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator /(double a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = a / Convert.ToDouble(b.RawData);
			return retVal;
		}

		/// <summary>
		/// The remainder takes the sign of the dividend, so -7 % 3 gives -1.
		/// </summary>
		public static DoubleCell operator %(DoubleCell a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) % Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator %(DoubleCell a, int b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) % b;
			return retVal;
		}

		public static DoubleCell operator %(DoubleCell a, double b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = Convert.ToDouble(a.RawData) % b;
			return retVal;
		}

		public static DoubleCell operator %(int a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = a % Convert.ToDouble(b.RawData);
			return retVal;
		}

		public static DoubleCell operator %(double a, DoubleCell b) {
			DoubleCell retVal = new DoubleCell();
			retVal.Number = a % Convert.ToDouble(b.RawData);
			return retVal;
		}

		/// <summary>
		/// A null operand raises NullReferenceException inside the try, so == gives false and !=
		/// gives true, even when both operands are null.
		/// </summary>
		public static bool operator == (DoubleCell a, DoubleCell b) {
			bool retVal = false;
			try {
				retVal = Convert.ToDouble(a.RawData) == Convert.ToDouble(b.RawData);
			} catch(NullReferenceException) {}
			return retVal;
		}

		/// <summary>
		/// Unlike the cell-to-cell pair, the mixed overloads do not catch anything, so a null cell
		/// operand throws.
		/// </summary>
		public static bool operator == (DoubleCell a, int b) {
			return Convert.ToDouble(a.RawData) == Convert.ToDouble(b);
		}

		public static bool operator == (DoubleCell a, double b) {
			return Convert.ToDouble(a.RawData) == b;
		}

		public static bool operator == (DoubleCell a, string b) {
			// Comparing with a string gives false for both == and !=.
			return false;
		}

		public static bool operator == (int a, DoubleCell b) {
			return Convert.ToDouble(b.RawData) == Convert.ToDouble(a);
		}

		public static bool operator == (double a, DoubleCell b) {
			return Convert.ToDouble(b.RawData) == a;
		}

		public static bool operator == (string a, DoubleCell b) {
			return false;
		}

		public static bool operator != (DoubleCell a, DoubleCell b) {
			bool retVal = true;
			try {
				retVal = Convert.ToDouble(a.RawData) != Convert.ToDouble(b.RawData);
			} catch(NullReferenceException) {}
			return retVal;
		}

		public static bool operator != (DoubleCell a, int b) {
			return Convert.ToDouble(a.RawData) != Convert.ToDouble(b);
		}

		public static bool operator != (DoubleCell a, double b) {
			return Convert.ToDouble(a.RawData) != b;
		}

		public static bool operator != (DoubleCell a, string b) {
			return false;
		}

		public static bool operator != (int a, DoubleCell b) {
			return Convert.ToDouble(b.RawData) != Convert.ToDouble(a);
		}

		public static bool operator != (double a, DoubleCell b) {
			return Convert.ToDouble(b.RawData) != a;
		}

		public static bool operator != (string a, DoubleCell b) {
			return false;
		}

		/// <summary>
		/// The ordering operators use plain double comparison, so a NaN operand makes every one of
		/// them false.
		/// </summary>
		public static bool operator >(DoubleCell a, DoubleCell b) {
			return (Convert.ToDouble(a.RawData) > Convert.ToDouble(b.RawData));
		}
        
		public static bool operator >(DoubleCell a, int b) {
			return (Convert.ToDouble(a.RawData) > b);
		}

		public static bool operator >(DoubleCell a, double b) {
			return (Convert.ToDouble(a.RawData) > b);
		}

		public static bool operator >(int a, DoubleCell b) {
			return (a > Convert.ToDouble(b.RawData));
		}
        
		public static bool operator >(double a, DoubleCell b) {
			return (a > Convert.ToDouble(b.RawData));
		}

		public static bool operator <(DoubleCell a, DoubleCell b) {
			return (Convert.ToDouble(a.RawData) < Convert.ToDouble(b.RawData));
		}
        
		public static bool operator <(DoubleCell a, int b) {
			return (Convert.ToDouble(a.RawData) < b);
		}

		public static bool operator <(DoubleCell a, double b) {
			return (Convert.ToDouble(a.RawData) < b);
		}

		public static bool operator <(int a, DoubleCell b) {
			return (a < Convert.ToDouble(b.RawData));
		}
        
		public static bool operator <(double a, DoubleCell b) {
			return (a < Convert.ToDouble(b.RawData));
		}

		public static bool operator >=(DoubleCell a, DoubleCell b) {
			return (Convert.ToDouble(a.RawData) >= Convert.ToDouble(b.RawData));
		}
        
		public static bool operator >=(DoubleCell a, int b) {
			return (Convert.ToDouble(a.RawData) >= b);
		}

		public static bool operator >=(DoubleCell a, double b) {
			return (Convert.ToDouble(a.RawData) >= b);
		}

		public static bool operator >=(int a, DoubleCell b) {
			return (a >= Convert.ToDouble(b.RawData));
		}
        
		public static bool operator >=(double a, DoubleCell b) {
			return (a >= Convert.ToDouble(b.RawData));
		}

		public static bool operator <=(DoubleCell a, DoubleCell b) {
			return (Convert.ToDouble(a.RawData) <= Convert.ToDouble(b.RawData));
		}
        
		public static bool operator <=(DoubleCell a, int b) {
			return (Convert.ToDouble(a.RawData) <= b);
		}

		public static bool operator <=(DoubleCell a, double b) {
			return (Convert.ToDouble(a.RawData) <= b);
		}

		public static bool operator <=(int a, DoubleCell b) {
			return (a <= Convert.ToDouble(b.RawData));
		}
        
		public static bool operator <=(double a, DoubleCell b) {
			return (a <= Convert.ToDouble(b.RawData));
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// StringCell has an arbitrary string value.
	/// </summary>
	[ComVisible(false)]
	public class StringCell : Cell
	{
		/// <summary>
		/// Value loaded from the module file; Restore returns a plain StringCell to it.
		/// </summary>
		private string orgData;
		private string cellData;

        /// <summary>
        /// Non-exposed ctor for internal string manipulation
        /// </summary>
        internal StringCell(string data) 
        {
            // Cells built this way carry only a value and serve as results of the + operators.
            cellData = data;
        }

		/// <summary>
		/// StringCell ctor w/given name, worksheet, column, and row for content module file syntax.
		/// </summary>
		/// <param name="name">Name of this cell.</param>
		/// <param name="worksheet">worksheet this cell belongs to.</param>
		/// <param name="col">Zero-based column number.</param>
		/// <param name="row">Zero-based row number.</param>
		public StringCell(string name, string worksheet, int col, int row) : base(name, worksheet, col, row, true)
		{
			orgData = "";
			cellData = "";
		}

		/// <summary>
		/// StringCell ctor w/given name, current string value, worksheet, column, and row.
		/// </summary>
		/// <param name="name">Name of this cell.</param>
		/// <param name="data">Value of this cell.</param>
		/// <param name="worksheet">worksheet this cell belongs to.</param>
		/// <param name="col">Zero-based column number.</param>
		/// <param name="row">Zero-based row number.</param>
		public StringCell(string name, string data, string worksheet, int col, int row) : base(name, worksheet, col, row, false)
		{
			orgData = data;
			cellData = data;
		}

		/// <summary>
		/// Formats the underlying data for display purposes.
		/// </summary>
		/// <param name="data">The unformatted data.</param>
		/// <returns>The formatted data as a string.</returns>
		protected override string Format(object data)
		{
			return data.ToString();
		}
		
		/// <summary>
		/// The formatted cell data.
		/// </summary>
		/// <value>Formatted string value.</value>
		public override object Data 
		{
			get { return Format(RawData); }
			set
			{
				cellData = (string)value;
				// A direct set replaces any formula until Restore turns it back on.
				useFormula = false;
				modified = true;
				
				ContentModule.Modified = true;
				// ModifiedCells is keyed by id, so each cell is added once however often it is
				// set.
				if(ContentModule.ActiveModule.ModifiedCells[id] == null)
				{
					ContentModule.ActiveModule.ModifiedCells.Add(id, this);
				}
			}
		}

		/// <summary>
		/// The raw cell data.
		/// </summary>
		/// <value>String value.</value>
		public override object RawData 
		{ 
			get 
			{ 
                object result = null;

				if(useFormula)
				{
					// Formula results are cached per id as strings, so later reads of a formula
					// cell return a string even when the formula gave a number.
					object cached = ContentModule.ActiveModule.GetCached(Id);
					if(cached != null)
					{
						result = cached;
					}
					else
					{
						object formulaResult = null;
						formulaResult = Formula();	
						if(formulaResult == null)
						{
							// A null result throws rather than caching; callers such as the
							// worksheet grid count this as an error.
							throw new Exception("Cell, " + Id + ", returned null from it's formula.");
						}
                        else
                        {
                            // Derived cells need to have their RawData used.
                            if(formulaResult.GetType().IsSubclassOf(typeof(Cell)))
                            {
                                // A formula that returns another cell yields that cell's value,
                                // which may run its formula in turn.
                                result = ((Cell)formulaResult).RawData;
                            }
                            else
                            {
                                result = formulaResult;
                            }
                        }
					    ContentModule.ActiveModule.Cache(Id, result.ToString());
                    }
                }
				else
				{
                    result = cellData;
                }

                return result;
            }
			set	{ Data = value; }
		}
		
		/// <summary>
		/// Restores the original value loaded from content module file.
		/// </summary>
		public override void Restore()
		{
			if(Modified)
			{
				// Subclasses have no original literal, so restoring them means going back to their
				// formula.
				if(this.GetType() == typeof(StringCell))
				{
					cellData = orgData;
					modified = false;
				}
				else
				{
					useFormula = true;
					modified = false;
				}
				
				ContentModule.Modified = true;
				if(ContentModule.ActiveModule.ModifiedCells[id] != null)
				{
					ContentModule.ActiveModule.ModifiedCells.Remove(id);
				}
			}
		}

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns>String value.</returns>
		public override string ToString()
		{
			return Data.ToString();
		}

		#region Equality Operators
		/// <summary>
		/// StringCell case-insensitive equality for compatible types.
		/// </summary>
		/// <param name="obj">Cell or string to compare to.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			bool result = false;

			// Validate given value is a Cell or native object
			if(
				obj.GetType().IsSubclassOf(typeof(Cell)) |
				obj.GetType() == typeof(string))
			{
				// Comparison ignores case, so "ABC" equals "abc".
				result = (System.Collections.CaseInsensitiveComparer.Default.Compare(RawData.ToString(), obj.ToString()) == 0);
			}
			return result;
		}

		public override int GetHashCode()
		{
			// Hashing is by identity while Equals compares values, so two equal cells can hash
			// differently.
			return base.GetHashCode ();
		}
		#endregion

		#region Cast Operators
		public static implicit operator string (StringCell a)
		{
			return a.Data.ToString();
		}

		public static explicit operator bool (StringCell a)
		{
			// Only the text "true" in any case converts to true; everything else is false.
			return a.Data.ToString().ToLower() == "true";
		}
		#endregion

		#region Math Operators
		static public StringCell operator + (StringCell a, StringCell b)
		{
            return new StringCell(a.Data.ToString() + b.Data.ToString());
        }

		static public StringCell operator + (StringCell a, int b)
		{
            return new StringCell(a.Data.ToString() + b.ToString());
        }

		static public StringCell operator + (StringCell a, double b)
		{
            return new StringCell(a.Data.ToString() + b.ToString());
        }

        static public StringCell operator + (int a, StringCell b)
        {
            // This overload reads RawData where the others read Data; for StringCell both give the
            // same text.
            return new StringCell(a.ToString() + b.RawData.ToString());
        }

		static public StringCell operator + (double a, StringCell b)
		{
            return new StringCell(a.ToString() + b.Data.ToString());
        }
#endregion

		#region Equality Operators
		static public bool operator == (StringCell a, Cell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b.RawData.ToString()) == 0);
        }

		static public bool operator == (StringCell a, string b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b) == 0);
        }

		static public bool operator == (string a, StringCell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a, b.RawData.ToString()) == 0);
        }

		static public bool operator != (StringCell a, Cell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b.RawData.ToString()) != 0);
        }

		static public bool operator != (StringCell a, string b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b) != 0);
        }

		static public bool operator != (string a, StringCell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a, b.RawData.ToString()) != 0);
        }

		static public bool operator >  (StringCell a, Cell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b.RawData.ToString()) > 0);
        }

		static public bool operator >  (StringCell a, string b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b) > 0);
        }

		static public bool operator >  (string a, StringCell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a, b.RawData.ToString()) > 0);
        }

		static public bool operator <  (StringCell a, Cell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b.RawData.ToString()) < 0);
        }

		static public bool operator <  (StringCell a, string b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b) < 0);
        }

		static public bool operator <  (string a, StringCell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a, b.RawData.ToString()) < 0);
        }

		static public bool operator >= (StringCell a, Cell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b.RawData.ToString()) >= 0);
        }

		static public bool operator >= (StringCell a, string b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b) >= 0);
        }

		static public bool operator >= (string a, StringCell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a, b.RawData.ToString()) >= 0);
        }

		static public bool operator <= (StringCell a, Cell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b.RawData.ToString()) <= 0);
        }

		static public bool operator <= (StringCell a, string b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(), b) <= 0);
        }

		static public bool operator <= (string a, StringCell b)
		{
			return (System.Collections.CaseInsensitiveComparer.Default.Compare(a, b.RawData.ToString()) <= 0);
        }
		#endregion
	}
}

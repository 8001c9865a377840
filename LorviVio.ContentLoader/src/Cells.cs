using System;
using System.IO;
using System.Collections.Generic;

namespace LorviVio.ContentLoader {

    /// <summary>
    /// Carries one report from a running operation to its listener; the percentage is clamped on
    /// construction, so receivers never see a value outside 0 to 100.
    /// </summary>
    public class OperationUpdateEventArgs {

        public enum UpdateType {Progress,Message,Complete,Error};

        private UpdateType eventType;
        private int percentDone;
        private string message;

        public int Progress { get { return percentDone; } }

        public string Message { get { return message; } }

        public UpdateType Type { get { return eventType; } }

        public OperationUpdateEventArgs(UpdateType type, int progress, String msg) {
            this.eventType = type;
            // Clamps the value to the range 0..100, so 150 becomes 100 and -5 becomes 0; the
            // message is kept as given, null included.
            this.percentDone = progress<0 ? 0 : progress>100 ? 100 : progress;
            this.message = msg;
        }
    }

    /// <summary>
    /// Throttles progress reporting for a loop of known size. The caller calls Increment once per
    /// item, and a Progress update reaches the proxy only every step items, while SetError and
    /// Message forward at once. Every call to the proxy is wrapped so that an exception thrown by
    /// the listener is swallowed and does not stop the operation.
    /// </summary>
    public class OperationTracker {

        public delegate void OperationUpdateEventHandler(Object sender, OperationUpdateEventArgs e);

        private IOperationUpdate proxy;
        /// <summary>
        /// count is the number of items seen so far and total is the expected item count. step is
        /// the number of items between reports once total is known; until then it holds the raw
        /// percentage passed to the two-argument constructor.
        /// </summary>
        private int count, step, total;

        /// <summary>
        /// Setting Total treats the stored step as a percentage and turns it into an item interval,
        /// e.g. stepPercent 10 followed by Total = 50 gives step 5.
        /// </summary>
        public int Total { get { return total; } set { total = value; step=(total*step)/100; } }

        /// <summary>
        /// Leaves total at zero, so Increment reports nothing until Total is set.
        /// </summary>
        public OperationTracker(IOperationUpdate obj, int stepPercent) {
            proxy = obj;
            count = 0; total = 0;
            step = stepPercent;
        }

        public OperationTracker(IOperationUpdate obj, int stepPercent, int totalItems) {
            proxy = obj;
            count = 0; total = totalItems;
            // Integer arithmetic truncates: 200 items at 5 percent give a step of 10, while 10
            // items at 5 percent give 0, which turns progress reports off entirely.
            step = (total*stepPercent)/100;
        }

        /// <summary>
        /// With total 200 and step 10, reports go out at counts 0, 10, 20 and so on, carrying 0, 5
        /// and 10 percent; count only advances while both step and total are positive.
        /// </summary>
        public void Increment() {
            if(step>0 && total>0) {
				// The check runs before count++, so the first call always reports 0 percent.
				if(count%step==0) {
					try {
						proxy.DoUpdate(new OperationUpdateEventArgs(OperationUpdateEventArgs.UpdateType.Progress,(count*100/total),""));
						// Blocks the calling thread for 250 ms after each report, so every report
						// adds that delay to the whole operation.
						System.Threading.Thread.Sleep(250);
					} catch {}
                }
                count++;
            }
        }

        /// <summary>
        /// Errors carry progress 0 and bypass the step throttle, so they are sent on every call.
        /// </summary>
        public void SetError(string msg) { 
			try { proxy.DoUpdate(new OperationUpdateEventArgs(OperationUpdateEventArgs.UpdateType.Error, 0, msg)); }
			catch(Exception) {}
        }	
 
        /// <summary>
        /// Sends free text with progress 0, unthrottled, and swallows any listener failure like the
        /// other senders.
        /// </summary>
        public void Message(string msg) {
			try { proxy.DoUpdate(new OperationUpdateEventArgs(OperationUpdateEventArgs.UpdateType.Message, 0, msg)); }
			catch(Exception) {}
        }

    }


    /// <summary>
    /// A cell which stores data of some type, including the Worksheet to which it belongs.
    /// </summary>
    /// <remarks>A cell is a representation of a single cell on any of the worksheets, which are defined by
    /// columns and rows. Each cell has an identifier, a worksheet name/ID, a column number and a
    /// row number.</remarks>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)] 
    public abstract class Cell {
    
        public enum DataFormat {Number, Currency, Percent, DateTime};

        /// <summary>
        /// The public constructor trims id but stores wsId as given; both are empty strings for
        /// cells built with the protected constructor.
        /// </summary>
        protected string id, wsId;
        protected int x, y;
        /// <summary>
        /// Both flags are set only by the constructors here; modified starts false and is exposed
        /// through Modified.
        /// </summary>
        protected bool useFormula, modified;
        /// <summary>
        /// A single stack shared by every cell instance, since it is static; CurrentCell reads its
        /// top entry.
        /// </summary>
        protected static Stack<string> cellTrace;

        /// <summary>
        /// Tolerance used by every numeric comparison below, e.g. 0.1+0.2 and 0.3 differ by about
        /// 5.5E-17 and so compare equal.
        /// </summary>
        public const double Insignificant = 1E-7;

        static Cell() {
            cellTrace = new Stack<string>();
        }

        /// <summary>
        /// Returns "unknown" when the stack is empty, so Peek is never called on an empty stack.
        /// </summary>
        public static string CurrentCell {
            get { return cellTrace.Count>0 ? cellTrace.Peek() : "unknown"; }
        }

        /// <summary>
        /// Appends one entry to CellError.log in the active module's working directory, opening and
        /// closing the file on each call so every entry is written out before returning. A null
        /// exception, message or cell still produces an entry, with those parts left empty or
        /// marked unknown.
        /// </summary>
        public static void LogException(Exception e, string message, Cell c) {
            string logPath = Path.Combine(ContentModule.ActiveModule.WorkingDirectory,"CellError.log");
            using(StreamWriter log = File.AppendText(logPath)) {
                lock(log) {
                    string cellname = "cell unknown";
                    if(c!=null) cellname = String.Format("Cell '{0}' (typeof: {1}) generated the formula error",c.Id,c.GetType().Name);

                    // The entry holds the timestamp, message, cell description, exception message
                    // and stack trace, followed by a blank line.
                    log.WriteLine("{0} {1} - {2}: {3}{4}\r\n",
                                         DateTime.Now.ToString("ddMMMyy HH:mm"), 
                                         string.IsNullOrEmpty(message) ? "" : message, 
                                         cellname, 
                                         (e==null ? "" : e.Message+"\r\n"), 
                                         (e==null ? "" : e.StackTrace));
                }
            }
        }

        /// <summary>
        /// For errors with no cell at hand; the entry reads "cell unknown".
        /// </summary>
        public static void LogException(Exception e, string message) {
            LogException(e, message, null);
        }

        /// <summary>Gets the identifier of this Cell as assigned in Excel.</summary>
        public string Id { get { return id; } }
        /// <summary>Gets the name of the worksheet the Cell is located on.</summary>
        public string Worksheet { get { return wsId; } }
        /// <summary>Gets the column of the Cell located in a spreadsheet.</summary>
        public int X { get { return x; } }
        /// <summary>Gets the row of the Cell located in a spreadsheet.</summary>
        public int Y { get { return y; } }
        /// <summary>Gets/sets the current data stored in this Cell.</summary>
        public virtual object Data { get { return null; } set { } }
        /// <summary>Gets/sets the raw (i.e. unchanged) data stored in this Cell.</summary>
        public virtual object RawData { get { return Data; } set { Data = value; } }
        /// <summary>Gets the modified state of this Cell. 
        /// True if this Cell has been modified since it was populated or last restored.</summary>
        public bool Modified { get { return modified; } }
        /// <summary>
        /// Uses the value cached on the active module when there is one. Otherwise it reads the raw
        /// "ExchangeRate" value, and if that lookup or its cast to double throws, it falls back to
        /// 1.
        /// </summary>
        public static double ExchangeRate {
            get { 
                object cachedValue = ContentModule.ActiveModule.GetCached("ExchangeRate");
                double exRate = cachedValue==null ? 1 : (double)cachedValue;
                try { if(cachedValue==null) exRate = (double)ContentModule.GetRawData("ExchangeRate"); } catch(Exception){}
                return exRate;
            }
        }
        /// <summary>
        /// Follows the same caching pattern as ExchangeRate, with "$" as the default when the cache
        /// is empty and the lookup throws or returns null.
        /// </summary>
        public static string CurrencySymbol {
            get { 
                object cachedValue = ContentModule.ActiveModule.GetCached("CurrencySymbol");
                string symbol = cachedValue==null ? "$" : (string)cachedValue;
                try { if(cachedValue==null) { symbol = (string)ContentModule.GetData("CurrencySymbol"); if(symbol==null) symbol="$"; } } catch(Exception){}
                return symbol;
            }
        }

        /// <summary>
        /// Builds an unnamed cell at column 0, row 0 that uses no formula.
        /// </summary>
        protected Cell() { id=""; wsId=""; x=0; y=0; useFormula=false; modified=false; }

        /// <summary>
        /// The name is trimmed, so " A1 " is stored as "A1"; a null name throws from Trim before
        /// any field is set.
        /// </summary>
        public Cell(string name, string worksheet, int col, int row, bool setFormula) {
            this.id = name.Trim();
            this.wsId = worksheet;
            x = col;
            y = row;
            useFormula = setFormula;
            modified = false;
        }

        /// <summary>
        /// Logs under this cell's id and runtime type name with an empty message.
        /// </summary>
        public void LogException(Exception e) {
            LogException(e, "", this);
        }

        /// <summary>Returns the value of a computational Cell.</summary>
        protected virtual object Formula() { return null; }

        /// <summary>
        /// Each subclass turns a raw value into its display text here.
        /// </summary>
        protected abstract string Format(object data);

        public abstract void Restore();

        /// <summary>
        /// Routes to the matching == overload by the runtime type of obj, so a cell can equal
        /// another cell, an int, a double or a string under the same tolerance and case rules. Any
        /// other type, null included, gives false.
        /// </summary>
        public override bool Equals(object obj) {
            bool eq = false;
            // The casts make the compiler pick the Cell,Cell overload rather than reference
            // equality.
            if(obj is Cell) eq = (Cell)obj==this;
            else if(obj is int) eq = this==(int)obj;
            else if(obj is double) eq = this==(double)obj;
            else if(obj is string) eq = this==(string)obj;
            return eq;
        }

        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Goes through Data rather than RawData; a null Data throws here.
        /// </summary>
        public override string ToString() { return Data.ToString(); }

        /// <summary>
        /// Like ToString, yields the Data text, so a cell can be passed wherever a string is
        /// expected.
        /// </summary>
        public static implicit operator string(Cell a) { return a.Data.ToString(); }
        /// <summary>
        /// Only a DoubleCell converts; any other cell type throws with its id in the message.
        /// </summary>
        public static implicit operator double(Cell a) {
            double res = 0;
            if(a is DoubleCell) res = Convert.ToDouble(a.RawData);
            else throw new Exception("Trying to use StringCell, "+a.Id+", as a numeric.");
            return res;
        }
        public static implicit operator int(Cell a) {
            int res = 0;
            // Convert.ToInt32 rounds to the nearest integer, sending halves to the even one, e.g.
            // 2.5 gives 2 and 3.5 gives 4.
            if(a is DoubleCell) res = Convert.ToInt32(a.RawData);
            else throw new Exception("Trying to use StringCell, "+a.Id+", as a numeric.");
            return res;
        }
        /// <summary>
        /// A DoubleCell is true when its value rounds to a positive integer, so 0.4 is false and
        /// 0.6 is true. Any other cell is true only if its Data text reads "true" in any letter
        /// case.
        /// </summary>
        public static explicit operator bool(Cell a) {
            bool res = false;
            if(a is DoubleCell) res = Convert.ToInt32(a.RawData)>0;
            else res = a.Data.ToString().ToLower()=="true";
            return res;
        }
        /// <summary>
        /// Two non-string cells add numerically into a new DoubleCell. If either is a StringCell,
        /// the Data texts are joined into a new StringCell instead. Neither operand is changed.
        /// </summary>
        public static Cell operator +(Cell a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell) && !(b is StringCell))
                n.Number = Convert.ToDouble(a.RawData)+Convert.ToDouble(b.RawData);
            else {
                // Joins the Data text, so a DoubleCell contributes its Data rather than its raw
                // number.
                StringCell n2 = new StringCell(a.Data.ToString()+b.Data.ToString());
                return n2;
            }
            return n;
        }
        public static Cell operator +(Cell a, int b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)+b;
            else {
                StringCell n2 = new StringCell(a.Data.ToString()+b.ToString());
                return n2;
            }
            return n;
        }
        public static Cell operator +(Cell a, double b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)+b;
            else {
                StringCell n2 = new StringCell(a.Data.ToString()+b.ToString());
                return n2;
            }
            return n;
        }
        /// <summary>
        /// Unlike the other + overloads, the text branch here appends b's RawData rather than its
        /// Data.
        /// </summary>
        public static Cell operator +(int a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = Convert.ToDouble(b.RawData)+a;
            else {
                StringCell n2 = new StringCell(a.ToString()+b.RawData.ToString());
                return n2;
            }
            return n;
        }
        public static Cell operator +(double a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = Convert.ToDouble(b.RawData)+a;
            else {
                StringCell n2 = new StringCell(a.ToString()+b.Data.ToString());
                return n2;
            }            
            return n;
        }
        /// <summary>
        /// Subtraction, multiplication, division and modulo accept no StringCell operand; they
        /// throw instead of falling back to text.
        /// </summary>
        public static Cell operator -(Cell a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell) && !(b is StringCell))
                n.Number = Convert.ToDouble(a.RawData)-Convert.ToDouble(b.RawData);
            else {
                // Picks a's id only when a's exact type is StringCell, otherwise b's; "Temporary"
                // appears in the message when that id is null.
                string str = (a.GetType()==typeof(StringCell)?a.Id:b.Id);
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(str==null?"Temporary":str));
            }
            return n;
        }
        public static Cell operator -(Cell a, int b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)-b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator -(Cell a, double b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)-b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator -(int a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = a-Convert.ToDouble(b.RawData);
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        public static Cell operator -(double a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = a-Convert.ToDouble(b.RawData);
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        /// <summary>
        /// Same rules as subtraction: a numeric result in a new DoubleCell, or an exception naming
        /// the string cell.
        /// </summary>
        public static Cell operator *(Cell a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell) && !(b is StringCell))
                n.Number = Convert.ToDouble(a.RawData)*Convert.ToDouble(b.RawData);
            else {
                string str = (a.GetType()==typeof(StringCell)?a.Id:b.Id);
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(str==null?"Temporary":str));
            }
            return n;
        }
        public static Cell operator *(Cell a, int b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)*b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator *(Cell a, double b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)*b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator *(int a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = Convert.ToDouble(b.RawData)*a;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        public static Cell operator *(double a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = Convert.ToDouble(b.RawData)*a;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        /// <summary>
        /// Operands are converted to double, so a zero divisor yields infinity or NaN rather than
        /// an exception.
        /// </summary>
        public static Cell operator /(Cell a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell) && !(b is StringCell))
                n.Number = Convert.ToDouble(a.RawData)/Convert.ToDouble(b.RawData);
            else {
                string str = (a.GetType()==typeof(StringCell)?a.Id:b.Id);
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(str==null?"Temporary":str));
            }
            return n;
        }
        /// <summary>
        /// The int divisor is promoted to double, so dividing by 0 also gives infinity or NaN.
        /// </summary>
        public static Cell operator /(Cell a, int b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)/b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator /(Cell a, double b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)/b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator /(int a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = a/Convert.ToDouble(b.RawData);
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        public static Cell operator /(double a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = a/Convert.ToDouble(b.RawData);
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        /// <summary>
        /// Double modulo keeps fractions, e.g. 7.5 % 2 gives 1.5.
        /// </summary>
        public static Cell operator %(Cell a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell) && !(b is StringCell))
                n.Number = Convert.ToDouble(a.RawData)%Convert.ToDouble(b.RawData);
            else {
                string str = (a.GetType()==typeof(StringCell)?a.Id:b.Id);
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(str==null?"Temporary":str));
            }
            return n;
        }
        public static Cell operator %(Cell a, int b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)%b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator %(Cell a, double b) {
            DoubleCell n = new DoubleCell();
            if(!(a is StringCell))
                n.Number = Convert.ToDouble(a.RawData)%b;
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(a.Id==null?"Temporary":a.Id));
            return n;
        }
        public static Cell operator %(int a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = a%Convert.ToDouble(b.RawData);
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        public static Cell operator %(double a, Cell b) {
            DoubleCell n = new DoubleCell();
            if(!(b is StringCell))
                n.Number = a%Convert.ToDouble(b.RawData);
            else
                throw new Exception("Trying to perform arithmetic operation on StringCell, "+(b.Id==null?"Temporary":b.Id));
            return n;
        }
        /// <summary>
        /// Two nulls are equal and one null is not. Non-null cells must have related runtime types
        /// (identical, one derived from the other, or sharing a direct base type); otherwise the
        /// result is false without any data being compared.
        /// </summary>
        public static bool operator ==(Cell a, Cell b) {
            bool result=false;
            if((object)a==null && (object)b==null) result=true;
            else if((object)a!=null && (object)b!=null) {
                if(a.GetType()==b.GetType() ||
                   a.GetType().IsSubclassOf(b.GetType()) ||
                   b.GetType().IsSubclassOf(a.GetType()) ||
                   (a.GetType().BaseType==b.GetType().BaseType)) {
                    // The type of a alone decides between numeric and text comparison: numbers
                    // match within Insignificant, and text matches ignoring case, so "abc" equals
                    // "ABC".
                    if(a is DoubleCell)
                        result = Math.Abs(Convert.ToDouble(a.RawData)-Convert.ToDouble(b.RawData))<Insignificant;
                    else
                        result = System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(),b.RawData.ToString())==0;
                }
            }
            return result;
        }
        /// <summary>
        /// Only a DoubleCell can equal a number; any other cell, or a null one, gives false without
        /// throwing.
        /// </summary>
        public static bool operator ==(Cell a, int b) {
            bool result=false;
            if(a is DoubleCell)
                result = Math.Abs(Convert.ToDouble(a.RawData)-b)<Insignificant;
            return result;
        }
        public static bool operator ==(Cell a, double b) {
            bool result=false;
            if(a is DoubleCell)
                result = Math.Abs(Convert.ToDouble(a.RawData)-b)<Insignificant;
            return result;
        }
        /// <summary>
        /// Only a StringCell can equal a string, and the match ignores case.
        /// </summary>
        public static bool operator ==(Cell a, string b) {
            bool result=false;
            if(a is StringCell)
                result = System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(),b)==0;
            return result;
        }
        public static bool operator ==(int a, Cell b) {
            bool result=false;
            if(b is DoubleCell)
                result = Math.Abs(a-Convert.ToDouble(b.RawData))<Insignificant;
            return result;
        }
        public static bool operator ==(double a, Cell b) {
            bool result=false;
            if(b is DoubleCell)
                result = Math.Abs(a-Convert.ToDouble(b.RawData))<Insignificant;
            return result;
        }
        public static bool operator ==(string a, Cell b) {
            bool result=false;
            if(b is StringCell)
                result = System.Collections.CaseInsensitiveComparer.Default.Compare(a,b.RawData.ToString())==0;
            return result;
        }
        /// <summary>
        /// Uses the same type rules as == with the outcome inverted: one null operand or unrelated
        /// types give true.
        /// </summary>
        public static bool operator !=(Cell a, Cell b) {
            bool result=true;
            if((object)a==null && (object)b==null) result=false;
            else if((object)a!=null && (object)b!=null) {
                if(a.GetType()==b.GetType() ||
                   a.GetType().IsSubclassOf(b.GetType()) ||
                   b.GetType().IsSubclassOf(a.GetType()) ||
                   (a.GetType().BaseType==b.GetType().BaseType)) {
                    if(a is DoubleCell)
                        result = Math.Abs(Convert.ToDouble(a.RawData)-Convert.ToDouble(b.RawData))>Insignificant;
                    else
                        result = !(System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(),b.RawData.ToString())==0);
                }
            }
            return result;
        }
        /// <summary>
        /// A cell that is not a DoubleCell is never equal to a number, so this returns true for it.
        /// </summary>
        public static bool operator !=(Cell a, int b) {
            bool result=true;
            if(a is DoubleCell)
                result = Math.Abs(Convert.ToDouble(a.RawData)-b)>Insignificant;
            return result;
        }
        public static bool operator !=(Cell a, double b) {
            bool result=true;
            if(a is DoubleCell)
                result = Math.Abs(Convert.ToDouble(a.RawData)-b)>Insignificant;
            return result;
        }
        public static bool operator !=(Cell a, string b) {
            bool result=true;
            if(a is StringCell)
                result = !(System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(),b)==0);
            return result;
        }
        public static bool operator !=(int a, Cell b) {
            bool result=true;
            if(b is DoubleCell)
                result = Math.Abs(a-Convert.ToDouble(b.RawData))>Insignificant;
            return result;
        }
        public static bool operator !=(double a, Cell b) {
            bool result=true;
            if(b is DoubleCell)
                result = Math.Abs(a-Convert.ToDouble(b.RawData))>Insignificant;
            return result;
        }
        public static bool operator !=(string a, Cell b) {
            bool result=true;
            if(b is StringCell)
                result = !(System.Collections.CaseInsensitiveComparer.Default.Compare(a,b.RawData.ToString())==0);
            return result;
        }
        /// <summary>
        /// Unlike ==, a null operand or unrelated types do not give false here: control falls
        /// through to the exception.
        /// </summary>
        public static bool operator >(Cell a, Cell b) {
            bool result=false;
            if((object)a!=null && (object)b!=null) {
                if(a.GetType()==b.GetType() ||
                   a.GetType().IsSubclassOf(b.GetType()) ||
                   b.GetType().IsSubclassOf(a.GetType()) ||
                   (a.GetType().BaseType==b.GetType().BaseType)) {
                    // A DoubleCell must exceed b by more than Insignificant, so 5.00000005 > 5 is
                    // false; text uses the default comparer, which respects case.
                    if(a is DoubleCell)
                        result = Convert.ToDouble(a.RawData)>Convert.ToDouble(b.RawData)+Insignificant;
                    else
                        result = (System.Collections.Comparer.Default.Compare(a.RawData.ToString(),b.RawData.ToString())>0);
                    return result;
                }
            }
            throw new Exception("Cannot use '>' comparison on cells of dissimilar types ("+a.Id+", "+b.Id+")");
        }
        /// <summary>
        /// A non-DoubleCell compares as not greater instead of throwing.
        /// </summary>
        public static bool operator >(Cell a, int b) {
            bool result=false;
            if(a is DoubleCell)
                result = Convert.ToDouble(a.RawData)>b+Insignificant;
            return result;
        }
        public static bool operator >(Cell a, double b) {
            bool result=false;
            if(a is DoubleCell)
                result = Convert.ToDouble(a.RawData)>b+Insignificant;
            return result;
        }
        public static bool operator >(int a, Cell b) {
            bool result=false;
            if(b is DoubleCell)
                result = a>Convert.ToDouble(b.RawData)+Insignificant;
            return result;
        }
        public static bool operator >(double a, Cell b) {
            bool result=false;
            if(b is DoubleCell)
                result = a>Convert.ToDouble(b.RawData)+Insignificant;
            return result;
        }
        /// <summary>
        /// Mirrors &gt;, except that text is ordered ignoring case.
        /// </summary>
        public static bool operator <(Cell a, Cell b) {
            bool result=false;
            if((object)a!=null && (object)b!=null) {
                if(a.GetType()==b.GetType() ||
                   a.GetType().IsSubclassOf(b.GetType()) ||
                   b.GetType().IsSubclassOf(a.GetType()) ||
                   (a.GetType().BaseType==b.GetType().BaseType)) {
                    // a must be below b by more than Insignificant to count as less.
                    if(a is DoubleCell)
                        result = Convert.ToDouble(a.RawData)<Convert.ToDouble(b.RawData)-Insignificant;
                    else
                        result = (System.Collections.CaseInsensitiveComparer.Default.Compare(a.RawData.ToString(),b.RawData.ToString())<0);
                    return result;
                }
            }
            throw new Exception("Cannot use '<' comparison on cells of dissimilar types ("+a.Id+", "+b.Id+")");
        }
        public static bool operator <(Cell a, int b) {
            bool result=false;
            if(a is DoubleCell)
                result = Convert.ToDouble(a.RawData)<b-Insignificant;
            return result;
        }
        public static bool operator <(Cell a, double b) {
            bool result=false;
            if(a is DoubleCell)
                result = Convert.ToDouble(a.RawData)<b-Insignificant;
            return result;
        }
        public static bool operator <(int a, Cell b) {
            bool result=false;
            if(b is DoubleCell)
                result = a<Convert.ToDouble(b.RawData)-Insignificant;
            return result;
        }
        public static bool operator <(double a, Cell b) {
            bool result=false;
            if(b is DoubleCell)
                result = a<Convert.ToDouble(b.RawData)-Insignificant;
            return result;
        }
        /// <summary>
        /// Built from &gt; and ==, so unrelated cell types throw from &gt; before == is tried. For
        /// example, 5.00000005 &gt;= 5 is false for &gt; but true for ==, giving true.
        /// </summary>
        public static bool operator >=(Cell a, Cell b) {
            return a>b || a==b;
        }
        /// <summary>
        /// With a number, a cell that is not a DoubleCell gives false for both parts.
        /// </summary>
        public static bool operator >=(Cell a, int b) {
            return a>b || a==b;
        }
        public static bool operator >=(Cell a, double b) {
            return a>b || a==b;
        }
        public static bool operator >=(int a, Cell b) {
            return a>b || a==b;
        }
        public static bool operator >=(double a, Cell b) {
            return a>b || a==b;
        }
        /// <summary>
        /// Composed the same way from &lt; and ==, so unrelated cell types throw here too.
        /// </summary>
        public static bool operator <=(Cell a, Cell b) {
            return a<b || a==b;
        }
        public static bool operator <=(Cell a, int b) {
            return a<b || a==b;
        }
        public static bool operator <=(Cell a, double b) {
            return a<b || a==b;
        }
        public static bool operator <=(int a, Cell b) {
            return a<b || a==b;
        }
        public static bool operator <=(double a, Cell b) {
            return a<b || a==b;
        }
    }
}

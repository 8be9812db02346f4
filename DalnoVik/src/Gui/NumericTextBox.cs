namespace DalnoVik.Gui
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// This text box only allow numberic values
	/// </summary>
	public class NumericTextBox : TextBox
	{

		const int ES_NUMBER = 0x2000;
		const int WM_KEYDOWN = 0x0100;
		const int WM_PASTE = 0x302;
		const int WM_CHAR = 0x102;

		private ToolTip toolTip;
		private int? max = int.MaxValue;
		private int? min = 0;

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public NumericTextBox()
		{
			this.min = null;

			this.toolTip = new ToolTip();
			this.toolTip.IsBalloon = true;

			this.toolTip.ToolTipTitle = "Invalid value";
			this.toolTip.Hide(this);
			this.toolTip.Active = false;

			this.toolTip.ToolTipIcon = ToolTipIcon.Error;
		}



		#region Overwritten methods
		/// <summary>
		/// Filters the pressed keys so that only numeric values within the allowed range are accepted
		/// </summary>
		/// <param name="msg">the window message</param>
		/// <returns>Returns true if the message was processed</returns>
		public override bool PreProcessMessage(ref Message msg) 
		{
          
			switch(msg.Msg)
			{
				case WM_KEYDOWN:
					Keys keyCode = (Keys)msg.WParam.ToInt32();

					bool isNumber = 
						(((((int)keyCode >= (int)Keys.D0) && ((int)keyCode <= (int)Keys.D9)) || 
						 ((((int)keyCode >= (int)Keys.NumPad0) && ((int)keyCode <= (int)Keys.NumPad9)))) 
						 && Control.ModifierKeys == Keys.None);

					bool isFunctionKey = ((int)keyCode >= (int)Keys.F1 && (int)keyCode <= (int)Keys.F24);
					bool isCtrl = keyCode == Keys.Control || keyCode == Keys.ControlKey;
					bool isShift = keyCode == Keys.Shift || keyCode == Keys.ShiftKey;

					bool isSelectAll = keyCode == Keys.A && Control.ModifierKeys == Keys.Control;
					bool isUndo = keyCode == Keys.Z && Control.ModifierKeys == Keys.Control; 
					bool isCut = keyCode == Keys.X && Control.ModifierKeys == Keys.Control;
					bool isCopy = keyCode == Keys.C && Control.ModifierKeys == Keys.Control;
					bool isPaste = keyCode == Keys.V && Control.ModifierKeys == Keys.Control;
					bool isEnter = keyCode == Keys.Enter;
					bool isInsert = keyCode == Keys.Insert;
					bool isDelete = keyCode == Keys.Delete;
					bool isTab = keyCode == Keys.Tab;
					bool isPeriod = keyCode == Keys.OemPeriod;
					bool isBackspace = keyCode == Keys.Back;
					bool isArrowKey = keyCode == Keys.Up || keyCode == Keys.Down || keyCode == Keys.Left ||
						keyCode == Keys.Right || keyCode == Keys.Home || keyCode == Keys.End;

					if(isPeriod) { msg.WParam = (IntPtr)(int)Keys.Tab; return base.PreProcessMessage(ref msg); }

					if (
					(isFunctionKey) || (isShift) || (isCtrl) || (isDelete) || (isEnter) || (isInsert) || (isTab) ||
					(isBackspace) || (isArrowKey) || (isSelectAll) || (isCopy) || (isCut) || (isPaste) || (isUndo)
					) 
					{
						return base.PreProcessMessage(ref msg); 
					}

					if(isNumber) 
					{
						char c = (int)keyCode >= (int)Keys.NumPad0 ? (char)('0' + ((int)keyCode - (int)Keys.NumPad0)) : (char)(int)msg.WParam;

						string a = GetValuePreview(c.ToString()); 
						if(NumberIsOk(a))
						{
							return false;
						}
						else
						{
							this.toolTip.Active = true;
                            this.toolTip.Show("The value must be less than " + this.Max.ToString(), this, 0, this.Height, 3000);
							return true;
						}
					}
					else
					{
						this.toolTip.Active = true;
                        this.toolTip.Show("The value must be numeric", this, 0, this.Height, 3000);
						return true;
					}
				default:
					return base.PreProcessMessage(ref msg);
			}
		}


		/// <summary>
		/// Returns true if the number is ok
		/// </summary>
		/// <param name="number">the number to check</param>
		/// <returns>Returns true if the number is ok, false otherwise</returns>
		private bool NumberIsOk(string number) 
		{
			int i = 0;
			try 
			{
				i = int.Parse(number);
			}
			catch(Exception) 
			{
				return false;
			}
			if(this.Max != null) 
			{
				return i <= (int)this.Max;
			}
			return true;
		}

		/// <summary>
		/// overridden WndProc
		/// </summary>
		/// <param name="m">the window message</param>
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg) 
			{
				case WM_PASTE:
					IDataObject clipboardData = Clipboard.GetDataObject();

					// See if the data is text and can be converted
					if (clipboardData.GetDataPresent(DataFormats.Text)) 
					{
						// Convert the data into a generic string
						string textData = (string)clipboardData.GetData(DataFormats.Text, false);

						// check if the data is numeric
						if(this.IsNumeric(textData)) 
						{
							if(!this.NumberIsOk(this.GetValuePreview(textData))) 
							{
								this.toolTip.Active = true;     
                                this.toolTip.Show("The value must be less than " + this.Max.ToString(), this, 0, this.Height, 3000);
								return;
							}
						}
						else 
						{
							this.toolTip.Active = true;     
                            this.toolTip.Show("The value must be numeric", this, 0, this.Height, 3000);
							return;
						}
					}
                    break;
				default:
					break;
			}
                
			// send the message to the base class
			base.WndProc (ref m);
		}

		/// <summary>
		/// Releases the resources used by this text box
		/// </summary>
		/// <param name="disposing">true to release managed resources</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && this.toolTip != null)
			{
				this.toolTip.Dispose();
				this.toolTip = null;
			}
			base.Dispose(disposing);
		}


		#endregion



		#region private methods
		/// <summary>
		/// Returns the value of this textbox with the subValue inserted where the caret is positioned, replacing
		/// the character(s) currently selected
		/// </summary>
		/// <param name="subValue">The string to insert</param>
		/// <returns>Returns the string thats the value with the subValue inserted at the index</returns>
		private string GetValuePreview(string subValue) 
		{
			if(this.Text == null || this.Text.Length == 0) 
			{
				return subValue;
			}
			string firstPart = "";
			if(this.SelectionStart > 0) 
			{
				firstPart = this.Text.Substring(0, this.SelectionStart);
			}
			string secondPart = "";
			if(this.SelectionStart < this.Text.Length + this.SelectionLength) 
			{
				secondPart = this.Text.Substring(this.SelectionStart + this.SelectionLength);
			}
			return firstPart + subValue + secondPart;
		}


		///<summary>
		/// Returns true if the string is numeric
		///</summary>
		///<param name="value">the string to check</param>
		///<returns>Returns true if it is numeric, false otherwise</returns>
		private bool IsNumeric(string value) 
		{
			try 
			{
				int i = int.Parse(value);
				return true;
			}
			catch { }
			return false;
		}


		#endregion


		#region Public properties

		/// <summary>
		/// Gets/Sets the max value allowed in the TextBox 
		/// </summary>
		public int? Max 
		{
			get 
			{
				return this.max;
			}
			set 
			{
				this.max = value;
			}
		}
         
		/// <summary>
		/// Gets/Sets the min value allowed in the TextBox 
		/// </summary>
		private int? Min 
		{
			get 
			{
				return this.min;
			}
			set 
			{
				this.min = value;
			}
		}

		/// <summary>
		/// Gets/Sets the value of the textbox. This property returns as null if the Text is not valid.
		/// </summary>
		public int? Value 
		{
			get 
			{
				int? v = null;
				if(this.Text != "") 
				{
					try 
					{
						v = int.Parse(this.Text);

					}
					catch {}
				}
				return v;
			}
			set 
			{
				if(value == null) 
				{
					this.Text = "";
				}
				else 
				{
					this.Text = value.ToString();
				}
			}
		}

		#endregion

	}
}

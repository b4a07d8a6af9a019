/*
 * Shows a small borderless dialog where the user chooses between a WEP key and a WPA pre-shared
 * key and types it in. Assigning Agent picks the key type from the agent's configured
 * authentication mode. The KeyType setter then updates the instruction text, the key index box and
 * the radio buttons. Save closes the dialog with OK only when IsKeyValidate accepts the text; the
 * caller then reads GetNetworkKey and PersistToWzc. The constructor places the form itself, which
 * is why StartPosition is Manual.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Screen;
using Microsoft.WindowsCE.Forms;
using Quanonor.PocketPC.Wireless.Wzc.Interop;
using AuthenticationMode = Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211.AuthenticationMode;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	/// <summary>
	/// Summary description for SetKeyForm.
	/// </summary>
	public class SetKeyForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays null until Agent is assigned.
		/// </summary>
		private WlanAgent _agent = null;
		/// <summary>
		/// Filled in by the KeyType setter with the name of the expected key kind.
		/// </summary>
		private static readonly string InstructionText = "Please enter the {0} and tap Save.";
		private KeyType _keyType;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.TextBox keyTextBox;
		private System.Windows.Forms.Label keyLabel;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.CheckBox rememberKeyCheckBox;
		private System.Windows.Forms.ComboBox keyIndexComboBox;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.RadioButton wepKeyRadioButton;
		private System.Windows.Forms.RadioButton wpaPskRadioButton;
		private System.Windows.Forms.Button cancelButton;

		public SetKeyForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Center the form when applicable
            int screenHeight = OrientationAware.GetScreenHeight();
            // The screen size is divided by the factor so the centering math below works in
            // unscaled units.
            int screenWidth = OrientationAware.GetScreenWidth();
            int factor = OrientationAware.GetFactor();

            // Portrait mode
            if ( screenHeight > screenWidth )
            {
                // For example, with factor 1 and Width 210, Left = (240 - 210) / 2 = 15. Math.Max
                // keeps a form wider than the area at 0 instead of off screen.
                Left = Math.Max( 0, ( 240 - Width / factor ) / 2 * factor );
                // For example, with Height 176, Top = (188 - 176) / 2 + 26 = 32.
                Top = Math.Max( 0, ( ( 188 - Height / factor ) / 2 + 26 ) * factor );
            }
            // Landscape mode
            else if ( screenHeight < screenWidth )
            {
                Left = Math.Max( 0, ( 320 - Width / factor ) / 2 * factor );
                Top = Math.Max( 0, ( ( 108 - Height / factor ) / 2 + 26 ) * factor );
            }
            // Square screen
            else
            {
                Left = Math.Max( 0, ( 240 - Width / factor ) / 2 * factor );
                Top = Math.Max( 0, ( ( 108 - Height / factor ) / 2 + 26 ) * factor );
            }
        }

		private void SetKeyForm_Load(object sender, EventArgs e)
		{
			keyIndexComboBox.SelectedIndex = 0;	// WEP key 1
			// Focusing the text box raises GotFocus, which shows the input panel.
			keyTextBox.Focus();
		}

		public WlanAgent Agent
		{
			get {return _agent;}
			set
			{
				if (_agent != value)
				{
					_agent = value;
					// Open and Shared both map to WEP. Any other mode throws, leaving _agent
					// already replaced.
					switch (_agent.Config.AuthenticationMode)
					{
						case AuthenticationMode.Open:
						case AuthenticationMode.Shared:
							KeyType = KeyType.Wep;
							break;
						case AuthenticationMode.WpaPsk:
							KeyType = KeyType.WpaPsk;
							break;
						default:
							throw new System.NotSupportedException(
								string.Format("AuthenticationMode.{0} is not supported in SetKeyForm", _agent.Config.AuthenticationMode));
					}
				}
			}
		}

		public KeyType KeyType
		{
			get {return _keyType;}
			set
			{
				// The equality check matters because setting Checked below raises CheckedChanged,
				// which assigns KeyType again; the repeated call then does nothing.
				if (_keyType != value)
				{
					_keyType = value;
					switch (value)
					{
						case KeyType.Wep:
							instructionLabel.Text = String.Format(InstructionText, "WEP alphabet or hexadecimal key");
							keyIndexComboBox.Enabled = true;
							keyIndexComboBox.SelectedIndex = 0;
							wepKeyRadioButton.Checked = true;
							break;
						case KeyType.WpaPsk:
							instructionLabel.Text = String.Format(InstructionText, "WPA Pre-Shared Key");
							// WPA-PSK has no key index, so the box is disabled and reset to its
							// first entry.
							keyIndexComboBox.Enabled = false;
							keyIndexComboBox.SelectedIndex = 0;
							wpaPskRadioButton.Checked = true;
							break;
						default:
							throw new NotSupportedException();
					}
				}
			}
		}

		public INetworkKey GetNetworkKey()
		{
			// Save only returns OK for a validated key, so a caller that acts on OK does not hit
			// this FormatException.
			if (!IsKeyValidate) throw new FormatException();

			switch (KeyType)
			{
				case KeyType.Wep:
					string wepkey = keyTextBox.Text;
					// Ten or 26 hex digits give a 5 or 13 byte key. For example, "0A1B2C3D4E"
					// becomes the bytes 0x0A, 0x1B, 0x2C, 0x3D, 0x4E.
					if (wepkey.Length == 10 || wepkey.Length == 26)
					{
						byte[] bytes = new byte[wepkey.Length / 2];
						for (int i = 0; i < bytes.Length; i++)
						{
							bytes[i] = byte.Parse(wepkey.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
						}
						return new WepHexKey(keyIndexComboBox.SelectedIndex, bytes);
					}
					else if (wepkey.Length == 5 || wepkey.Length == 13)
					{
						// Five or 13 characters are taken as an alphabet key as typed. The
						// selected index (0 to 3) is the WEP key slot.
						return new WepAlphabetKey(keyIndexComboBox.SelectedIndex, wepkey);
					}
					else
						throw new InvalidOperationException(string.Format("Invalid WEP key length ({0})", wepkey.Length));
				case KeyType.WpaPsk:
					return new WpaPreSharedKey(keyTextBox.Text);
				default:
					throw new NotSupportedException(string.Format("Unsupported key type ({0})", KeyType));
			}
		}

		private bool IsKeyValidate
		{
			get
			{
				switch (KeyType)
				{
					case KeyType.Wep:
						if (keyTextBox.Text.Length == 10 || keyTextBox.Text.Length == 26)
						{
							// Each pair of characters is parsed as one hex byte. The first pair
							// that fails to parse rejects the key.
							for (int i = 0; i < keyTextBox.Text.Length; i+=2)
							{
                                try
                                {
								    byte.Parse(keyTextBox.Text.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                                }
                                catch (System.FormatException)
                                {
                                    return false;
                                }
							}
							return true;
						}
						else if (keyTextBox.Text.Length == 5 || keyTextBox.Text.Length == 13)
						{
							return true;
						}
						else
							return false;
					case KeyType.WpaPsk:
						int length = keyTextBox.Text.Length;
						// Accepts 8 to 63 characters; the content itself is not checked.
						if (length >= 8 && length <= 63) return true;
						return false;
					default:
						throw new NotSupportedException(string.Format("Unsupported KeyType ({0})", KeyType));
				}
			}
		}

		public bool PersistToWzc
		{
			// As set up in InitializeComponent, the box is checked and disabled, so this returns
			// true unless the box is changed elsewhere.
			get {return rememberKeyCheckBox.Checked;}
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			if (IsKeyValidate)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
			else
			{
				// On failure the form stays open and the message lists the lengths the current key
				// type allows.
				switch (KeyType)
				{
					case KeyType.Wep:
						MessageBox.Show("Key must be either 40-bit or 104-bit.\r\n" +
							"Alphabet key must be of length 5 or 13 and hexadecimal key must be of length 10 or 26.",
							"Invalid key",
							MessageBoxButtons.OK,
							MessageBoxIcon.Exclamation,
							MessageBoxDefaultButton.Button1);
						break;
					case KeyType.WpaPsk:
						MessageBox.Show("Key length must between 8 and 63.",
							"Invalid key",
							MessageBoxButtons.OK,
							MessageBoxIcon.Exclamation,
							MessageBoxDefaultButton.Button1);
						break;
				}
			}				
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void keyTextBox_GotFocus(object sender, EventArgs e)
		{
			// Shows the soft input panel only while the key box has focus.
			inputPanel.Enabled = true;
		}

		private void keyTextBox_LostFocus(object sender, EventArgs e)
		{
			inputPanel.Enabled = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			using (Pen pen = new Pen(ForeColor))
			{
				// The form has no border style, so two nested 1-pixel rectangles are drawn as its
				// frame. Subtracting 3 and 5 keeps their right and bottom edges inside the client
				// area.
				e.Graphics.DrawRectangle(pen, new Rectangle(1, 1, Width - 3, Height - 3));
				e.Graphics.DrawRectangle(pen, new Rectangle(2, 2, Width - 5, Height - 5));
			}
		}

		private void wepKeyRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged also fires when a button is unchecked, so only the newly checked
			// button changes KeyType.
			if (wepKeyRadioButton.Checked)
			{
				KeyType = KeyType.Wep;
			}
		}

		private void wpaPskRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (wpaPskRadioButton.Checked)
			{
				KeyType = KeyType.WpaPsk;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.instructionLabel = new System.Windows.Forms.Label();
			this.keyTextBox = new System.Windows.Forms.TextBox();
			this.keyLabel = new System.Windows.Forms.Label();
			this.saveButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.rememberKeyCheckBox = new System.Windows.Forms.CheckBox();
			this.keyIndexComboBox = new System.Windows.Forms.ComboBox();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.wepKeyRadioButton = new System.Windows.Forms.RadioButton();
			this.wpaPskRadioButton = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// instructionLabel
			// 
			this.instructionLabel.Location = new System.Drawing.Point(8, 8);
			this.instructionLabel.Name = "instructionLabel";
			this.instructionLabel.Size = new System.Drawing.Size(192, 32);
			this.instructionLabel.Text = "Please enter the network key and tap Save.";
			// 
			// keyTextBox
			// 
			this.keyTextBox.Location = new System.Drawing.Point(40, 44);
			this.keyTextBox.Name = "keyTextBox";
			this.keyTextBox.Size = new System.Drawing.Size(129, 21);
			this.keyTextBox.TabIndex = 0;
			this.keyTextBox.LostFocus += new System.EventHandler(this.keyTextBox_LostFocus);
			this.keyTextBox.GotFocus += new System.EventHandler(this.keyTextBox_GotFocus);
			// 
			// keyLabel
			// 
			this.keyLabel.Location = new System.Drawing.Point(8, 44);
			this.keyLabel.Name = "keyLabel";
			this.keyLabel.Size = new System.Drawing.Size(40, 20);
			this.keyLabel.Text = "Key:";
			// 
			// saveButton
			// 
			this.saveButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.saveButton.Location = new System.Drawing.Point(64, 144);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(64, 20);
			this.saveButton.TabIndex = 5;
			this.saveButton.Text = "&Save";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.cancelButton.Location = new System.Drawing.Point(136, 144);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(64, 20);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// rememberKeyCheckBox
			// 
			this.rememberKeyCheckBox.Checked = true;
			this.rememberKeyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rememberKeyCheckBox.Enabled = false;
			this.rememberKeyCheckBox.Location = new System.Drawing.Point(8, 112);
			this.rememberKeyCheckBox.Name = "rememberKeyCheckBox";
			this.rememberKeyCheckBox.Size = new System.Drawing.Size(192, 20);
			this.rememberKeyCheckBox.TabIndex = 4;
			this.rememberKeyCheckBox.Text = "&Remember key in system";
			// 
			// keyIndexComboBox
			// 
			this.keyIndexComboBox.Items.Add("1");
			this.keyIndexComboBox.Items.Add("2");
			this.keyIndexComboBox.Items.Add("3");
			this.keyIndexComboBox.Items.Add("4");
			this.keyIndexComboBox.Location = new System.Drawing.Point(168, 44);
			this.keyIndexComboBox.Name = "keyIndexComboBox";
			this.keyIndexComboBox.Size = new System.Drawing.Size(32, 22);
			this.keyIndexComboBox.TabIndex = 1;
			// 
			// wepKeyRadioButton
			// 
			this.wepKeyRadioButton.Checked = true;
			this.wepKeyRadioButton.Location = new System.Drawing.Point(40, 68);
			this.wepKeyRadioButton.Name = "wepKeyRadioButton";
			this.wepKeyRadioButton.Size = new System.Drawing.Size(160, 20);
			this.wepKeyRadioButton.TabIndex = 2;
			this.wepKeyRadioButton.Text = "&WEP network key";
			this.wepKeyRadioButton.CheckedChanged += new System.EventHandler(this.wepKeyRadioButton_CheckedChanged);
			// 
			// wpaPskRadioButton
			// 
			this.wpaPskRadioButton.Location = new System.Drawing.Point(40, 88);
			this.wpaPskRadioButton.Name = "wpaPskRadioButton";
			this.wpaPskRadioButton.Size = new System.Drawing.Size(160, 20);
			this.wpaPskRadioButton.TabIndex = 3;
			this.wpaPskRadioButton.Text = "WPA Pre-Shared Key";
			this.wpaPskRadioButton.CheckedChanged += new System.EventHandler(this.wpaPskRadioButton_CheckedChanged);
			// 
			// SetKeyForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(210, 176);
			this.ControlBox = false;
			this.Controls.Add(this.wpaPskRadioButton);
			this.Controls.Add(this.wepKeyRadioButton);
			this.Controls.Add(this.keyIndexComboBox);
			this.Controls.Add(this.rememberKeyCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.keyTextBox);
			this.Controls.Add(this.keyLabel);
			this.Controls.Add(this.instructionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "SetKeyForm";
			this.Text = "Set Key";
			this.Load += new System.EventHandler(this.SetKeyForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}

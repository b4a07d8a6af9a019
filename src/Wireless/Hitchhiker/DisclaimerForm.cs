/*
 * Presents a fixed liability text with agree and disagree buttons and a check box, returning the
 * choice through DialogResult and the check-box state through NextTimeShowDisclaimer. The
 * constructor builds the controls, fills in the text and lays them out for the current screen
 * class, and only after that subscribes to Resize so that later rotations reapply the layout.
 * NoAsk switches between the two-button prompt and a read-only view that is closed with the
 * control box. Each layout method assigns absolute bounds, and the VGA methods double every QVGA
 * number.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;
using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
  /// <summary>
  /// Shows the disclaimer; DialogResult is Yes on agree and No on disagree, and the check box
  /// records whether to show it next time.
  /// </summary>
  public class DisclaimerForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Internal and static, so other types in the assembly can reach it without an instance; each
    /// \r\n\r\n pair puts a blank line between paragraphs in the label.
    /// </summary>
    internal static readonly string Disclaimer = "This program is provided 'AS IS' without warranty of any kind, either expressed implied, " +
        "including, but not limited to, the implied warranties of merchantability and fitness for " +
        "a particular purpose. The entire risk as to the quality and performance of the program is " +
        "with you.\r\n\r\n" +
        "In no event shall Quanonor Consultant Group be liable to you for any damages, " +
        "including any lost profits, lost savings or other indirect, incidental or consequential " +
        "damages arising out of the use or inability to use such program.\r\n\r\n" +
        "By clicking \"I Agree\" button, you understand that this program serves solely as a tool " +
        "to establish connections to authorized wireless LAN access points. You also agree any information " +
        "obtained from this program should not be used to intervening operation of these networks.";
    private System.Windows.Forms.CheckBox doNotShowDisclaimerCheckBox;
    private System.Windows.Forms.Button agreeButton;
    private System.Windows.Forms.Label disclaimerLabel;
    private System.Windows.Forms.Button disagreeButton;

    public DisclaimerForm()
    {
      InitializeComponent();

      // The text is assigned here because InitializeComponent gives the label a font and bounds
      // but no text.
      this.disclaimerLabel.Text = Disclaimer;
      LayoutComponent();
      // Hooked after the first layout so a rotation or resize reapplies the bounds.
      this.Resize += new EventHandler(DisclaimerForm_Resize);
    }

    public bool NextTimeShowDisclaimer
    {
      get
      {
        // Inverts the check box, which asks the opposite question.
        return (!doNotShowDisclaimerCheckBox.Checked);
      }
      set
      {
        // Setting true clears the box, so passing a stored preference of false shows it already
        // checked.
        doNotShowDisclaimerCheckBox.Checked = (!value);
      }
    }

    private void agreeButton_Click(object sender, System.EventArgs e)
    {
      // Yes is the value a caller of ShowDialog receives when the user agrees.
      this.DialogResult = System.Windows.Forms.DialogResult.Yes;
      // DialogResult is set before Close so the caller reads the choice.
      Close();
    }

    private void disagreeButton_Click(object sender, System.EventArgs e)
    {
      // No is the value a caller of ShowDialog receives when the user disagrees.
      this.DialogResult = System.Windows.Forms.DialogResult.No;
      Close();
    }

    /// <summary>
    /// True shows the text read-only: both buttons are hidden, the control box is shown so the form
    /// can still close, and the check box moves up into the button row.
    /// </summary>
    public bool NoAsk
    {
      set
      {
        // The property can only be set. Each assignment sets visibility, ControlBox and the
        // check-box row together, so setting true and then false restores the prompt layout.
        if (value)
        {
          this.agreeButton.Visible = false;
          this.disagreeButton.Visible = false;
          this.ControlBox = true;

          // The check box copies the button's current Top, so it lands at Y 224 under the QVGA
          // layout or Y 448 under the VGA layout.
          this.doNotShowDisclaimerCheckBox.Top = this.agreeButton.Top;
        }
        else
        {
          this.agreeButton.Visible = true;
          this.disagreeButton.Visible = true;
          this.ControlBox = false;

          // With the buttons shown, the check box sits 24 pixels under them, matching the 224 and
          // 248 rows of the QVGA layout.
          this.doNotShowDisclaimerCheckBox.Top = this.agreeButton.Top + 24;
        }
      }
    }

    void DisclaimerForm_Resize(object sender, EventArgs args)
    {
      LayoutComponent();
    }

    /// <summary>
    /// Chooses fixed bounds by screen class; an orientation not listed leaves the current bounds
    /// unchanged.
    /// </summary>
    void LayoutComponent()
    {
      // The orientation is read on every call, so each resize picks bounds for the screen as it is
      // at that moment.
      switch (OrientationAware.GetOrientation())
      {
        case ScreenOrientation.QvgaPortrait: LayoutComponentForQvgaPortrait(); break;
        case ScreenOrientation.QvgaLandscape: LayoutComponentForQvgaLandscape(); break;
        case ScreenOrientation.QvgaSquare: LayoutComponentForQvgaSquare(); break;

        case ScreenOrientation.VgaPortrait: LayoutComponentForVgaPortrait(); break;
        case ScreenOrientation.VgaLandscape: LayoutComponentForVgaLandscape(); break;
        case ScreenOrientation.VgaSquare: LayoutComponentForVgaSquare(); break;
      }
    }

    /// <summary>
    /// Coordinates fit a 240-wide client area: an 8-pixel margin, a 224-wide text block, and
    /// buttons at X 8 and 160 (160 + 72 = 232).
    /// </summary>
    void LayoutComponentForQvgaPortrait()
    {
      // The label ends at Y 216 (8 + 208), and the button row starts 8 pixels lower at 224.
      this.disclaimerLabel.Bounds = new System.Drawing.Rectangle(8, 8, 224, 208);
      this.agreeButton.Bounds = new System.Drawing.Rectangle(8, 224, 72, 20);
      this.doNotShowDisclaimerCheckBox.Bounds = new System.Drawing.Rectangle(8, 248, 208, 20);
      this.disagreeButton.Bounds = new System.Drawing.Rectangle(160, 224, 72, 20);
    }

    /// <summary>
    /// Landscape and square use the same bounds as portrait.
    /// </summary>
    void LayoutComponentForQvgaLandscape()
    {
      this.disclaimerLabel.Bounds = new System.Drawing.Rectangle(8, 8, 224, 208);
      this.agreeButton.Bounds = new System.Drawing.Rectangle(8, 224, 72, 20);
      this.doNotShowDisclaimerCheckBox.Bounds = new System.Drawing.Rectangle(8, 248, 208, 20);
      this.disagreeButton.Bounds = new System.Drawing.Rectangle(160, 224, 72, 20);
    }

    void LayoutComponentForQvgaSquare()
    {
      this.disclaimerLabel.Bounds = new System.Drawing.Rectangle(8, 8, 224, 208);
      this.agreeButton.Bounds = new System.Drawing.Rectangle(8, 224, 72, 20);
      this.doNotShowDisclaimerCheckBox.Bounds = new System.Drawing.Rectangle(8, 248, 208, 20);
      this.disagreeButton.Bounds = new System.Drawing.Rectangle(160, 224, 72, 20);
    }

    void LayoutComponentForVgaPortrait()
    {
      // VGA uses the QVGA layout with every value doubled, e.g. the label becomes 448 by 416 at
      // (16, 16).
      this.disclaimerLabel.Bounds = new Rectangle(8 * 2, 8 * 2, 224 * 2, 208 * 2);
      this.agreeButton.Bounds = new Rectangle(8 * 2, 224 * 2, 72 * 2, 20 * 2);
      this.doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8 * 2, 248 * 2, 208 * 2, 20 * 2);
      this.disagreeButton.Bounds = new Rectangle(160 * 2, 224 * 2, 72 * 2, 20 * 2);
    }

    void LayoutComponentForVgaLandscape()
    {
      this.disclaimerLabel.Bounds = new Rectangle(8 * 2, 8 * 2, 224 * 2, 208 * 2);
      this.agreeButton.Bounds = new Rectangle(8 * 2, 224 * 2, 72 * 2, 20 * 2);
      this.doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8 * 2, 248 * 2, 208 * 2, 20 * 2);
      this.disagreeButton.Bounds = new Rectangle(160 * 2, 224 * 2, 72 * 2, 20 * 2);
    }

    void LayoutComponentForVgaSquare()
    {
      this.disclaimerLabel.Bounds = new Rectangle(8 * 2, 8 * 2, 224 * 2, 208 * 2);
      this.agreeButton.Bounds = new Rectangle(8 * 2, 224 * 2, 72 * 2, 20 * 2);
      this.doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8 * 2, 248 * 2, 208 * 2, 20 * 2);
      this.disagreeButton.Bounds = new Rectangle(160 * 2, 224 * 2, 72 * 2, 20 * 2);
    }

    protected override void Dispose(bool disposing)
    {
      // InitializeComponent never assigns components, so it stays null and only base.Dispose does
      // work here.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// These are the same QVGA bounds that LayoutComponentForQvgaPortrait sets. SuspendLayout and
    /// ResumeLayout(false) batch the setup without forcing a layout pass. The tab order runs agree,
    /// disagree, then the check box. The 240 by 294 client area leaves room below the check box,
    /// which ends at Y 268.
    /// </summary>
    private void InitializeComponent()
    {
      this.doNotShowDisclaimerCheckBox = new System.Windows.Forms.CheckBox();
      this.agreeButton = new System.Windows.Forms.Button();
      this.disagreeButton = new System.Windows.Forms.Button();
      this.disclaimerLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // doNotShowDisclaimerCheckBox
      this.doNotShowDisclaimerCheckBox.Location = new System.Drawing.Point(8, 248);
      this.doNotShowDisclaimerCheckBox.Name = "doNotShowDisclaimerCheckBox";
      this.doNotShowDisclaimerCheckBox.Size = new System.Drawing.Size(208, 20);
      this.doNotShowDisclaimerCheckBox.TabIndex = 2;
      this.doNotShowDisclaimerCheckBox.Text = "&Do not show disclaimer next time";
      // agreeButton
      this.agreeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
      this.agreeButton.Location = new System.Drawing.Point(8, 224);
      this.agreeButton.Name = "agreeButton";
      this.agreeButton.Size = new System.Drawing.Size(72, 20);
      this.agreeButton.TabIndex = 0;
      this.agreeButton.Text = "I &Agree";
      this.agreeButton.Click += new System.EventHandler(this.agreeButton_Click);
      // disagreeButton
      this.disagreeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
      this.disagreeButton.Location = new System.Drawing.Point(160, 224);
      this.disagreeButton.Name = "disagreeButton";
      this.disagreeButton.Size = new System.Drawing.Size(72, 20);
      this.disagreeButton.TabIndex = 1;
      this.disagreeButton.Text = "I &Disagree";
      this.disagreeButton.Click += new System.EventHandler(this.disagreeButton_Click);
      // disclaimerLabel
      this.disclaimerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
      this.disclaimerLabel.Location = new System.Drawing.Point(8, 8);
      this.disclaimerLabel.Name = "disclaimerLabel";
      this.disclaimerLabel.Size = new System.Drawing.Size(224, 208);
      // DisclaimerForm
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(240, 294);
      this.ControlBox = false;
      this.Controls.Add(this.disclaimerLabel);
      this.Controls.Add(this.agreeButton);
      this.Controls.Add(this.doNotShowDisclaimerCheckBox);
      this.Controls.Add(this.disagreeButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DisclaimerForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Disclaimer";
      this.ResumeLayout(false);

    }
  }
}

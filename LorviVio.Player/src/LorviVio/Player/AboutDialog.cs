using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LorviVio.Player
{
	public class AboutDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox logoBox;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Label productLabel;
		private System.Windows.Forms.Label copyrightLabel;
		private System.Windows.Forms.Label productVersion;
		private System.Windows.Forms.Label description;
		private System.Windows.Forms.Label descLabel;
		private System.Windows.Forms.Label trademarkLabel;
		private System.ComponentModel.Container components = null;

		public AboutDialog()
		{
			InitializeComponent();
			CenterToScreen();

			productLabel.Text = Product;
			productVersion.Text = Version;
			copyrightLabel.Text = Copyright;
			descLabel.Text = Description;
			trademarkLabel.Text = Trademark;
			Text = "About " + Product;
		}

		public static string Version
		{
			get { return "v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
		}

		public static string Copyright
		{
			get
			{
				Assembly currApp = System.Reflection.Assembly.GetExecutingAssembly();
				object[] coAttribs;
				coAttribs = currApp.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
				// Taking the first element assumes the assembly declares an
				// AssemblyCopyrightAttribute. With none, the array is empty and this line throws,
				// which also stops the constructor. Product, Description and Trademark make the
				// same assumption about their attributes.
				AssemblyCopyrightAttribute coAttrib = (AssemblyCopyrightAttribute)coAttribs[0];
				return coAttrib.Copyright;
			}
		}

		public static string Product
		{
			get
			{
				Assembly currApp = System.Reflection.Assembly.GetExecutingAssembly();
				object[] prAttribs;
				prAttribs = currApp.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
				// The constructor reads Product twice, once for the label and once for the window
				// title, so the assembly is queried for it both times.
				AssemblyProductAttribute prAttrib = (AssemblyProductAttribute)prAttribs[0];
				return prAttrib.Product;
			}
		}

		public static string Description
		{
			get
			{
				Assembly currApp = System.Reflection.Assembly.GetExecutingAssembly();
				object[] cAttribs;
				cAttribs = currApp.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
				AssemblyDescriptionAttribute cAttrib = (AssemblyDescriptionAttribute)cAttribs[0];
				return cAttrib.Description;
			}
		}

		public static string Trademark
		{
			get
			{
				Assembly currApp = System.Reflection.Assembly.GetExecutingAssembly();
				object[] tAttribs;
				tAttribs = currApp.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), true);
				AssemblyTrademarkAttribute tAttrib = (AssemblyTrademarkAttribute)tAttribs[0];
				return tAttrib.Trademark;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
			this.logoBox = new System.Windows.Forms.PictureBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.productLabel = new System.Windows.Forms.Label();
			this.copyrightLabel = new System.Windows.Forms.Label();
			this.productVersion = new System.Windows.Forms.Label();
			this.description = new System.Windows.Forms.Label();
			this.descLabel = new System.Windows.Forms.Label();
			this.trademarkLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
			this.SuspendLayout();
			// 
			// logoBox
			// 
			this.logoBox.Image = ((System.Drawing.Image) (resources.GetObject("logoBox.Image")));
			this.logoBox.Location = new System.Drawing.Point(12, 12);
			this.logoBox.Name = "logoBox";
			this.logoBox.Size = new System.Drawing.Size(96, 72);
			this.logoBox.TabIndex = 0;
			this.logoBox.TabStop = false;
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(195, 407);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			// 
			// productLabel
			// 
			this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.productLabel.Location = new System.Drawing.Point(128, 12);
			this.productLabel.Name = "productLabel";
			this.productLabel.Size = new System.Drawing.Size(334, 16);
			this.productLabel.TabIndex = 2;
			this.productLabel.Text = "Product Name";
			// 
			// copyrightLabel
			// 
			this.copyrightLabel.Location = new System.Drawing.Point(128, 60);
			this.copyrightLabel.Name = "copyrightLabel";
			this.copyrightLabel.Size = new System.Drawing.Size(334, 36);
			this.copyrightLabel.TabIndex = 3;
			this.copyrightLabel.Text = "Copyright";
			// 
			// productVersion
			// 
			this.productVersion.Location = new System.Drawing.Point(128, 35);
			this.productVersion.Name = "productVersion";
			this.productVersion.Size = new System.Drawing.Size(334, 16);
			this.productVersion.TabIndex = 4;
			this.productVersion.Text = "Product Version";
			// 
			// description
			// 
			this.description.Location = new System.Drawing.Point(12, 273);
			this.description.Name = "description";
			this.description.Size = new System.Drawing.Size(450, 56);
			this.description.TabIndex = 5;
			this.description.Text = resources.GetString("description.Text");
			// 
			// descLabel
			// 
			this.descLabel.Location = new System.Drawing.Point(12, 106);
			this.descLabel.Name = "descLabel";
			this.descLabel.Size = new System.Drawing.Size(450, 152);
			this.descLabel.TabIndex = 6;
			this.descLabel.Text = "Description";
			// 
			// trademarkLabel
			// 
			this.trademarkLabel.Location = new System.Drawing.Point(12, 336);
			this.trademarkLabel.Name = "trademarkLabel";
			this.trademarkLabel.Size = new System.Drawing.Size(450, 56);
			this.trademarkLabel.TabIndex = 7;
			this.trademarkLabel.Text = "Trademarks";
			// 
			// dialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(474, 442);
			this.Controls.Add(this.trademarkLabel);
			this.Controls.Add(this.descLabel);
			this.Controls.Add(this.description);
			this.Controls.Add(this.productVersion);
			this.Controls.Add(this.copyrightLabel);
			this.Controls.Add(this.productLabel);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.logoBox);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}

namespace jalroTix
{
	partial class jalroTixService
	{
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.jalroTixLog = new System.Diagnostics.EventLog();
			((System.ComponentModel.ISupportInitialize)(this.jalroTixLog)).BeginInit();
			//
			// jalroTixService
			//
			this.ServiceName = "jalroTix";
			((System.ComponentModel.ISupportInitialize)(this.jalroTixLog)).EndInit();
		}
		#endregion
	}
}

/*
 * An empty DevExpress XtraUserControl: the constructor creates the component container, and
 * Dispose releases it before the base control's own disposal.
 */
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace [!output SAFE_NAMESPACE_NAME] {
	public class [!output SAFE_CLASS_NAME] : XtraUserControl {
		private IContainer components = null;

		public [!output SAFE_CLASS_NAME]() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new Container();
		}
	}
}

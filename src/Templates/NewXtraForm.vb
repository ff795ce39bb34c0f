' Empty XtraForm whose constructor builds the container that Dispose later releases.
Imports System.ComponentModel
Imports DevExpress.XtraEditors

Namespace [!output SAFE_NAMESPACE_NAME]
	Public Class [!output SAFE_CLASS_NAME]
		Inherits XtraForm

		Private components As IContainer = Nothing

		Public Sub New()
			InitializeComponent()
		End Sub

		Protected Overrides Sub Dispose(ByVal disposing As Boolean)
			' Releases owned components only for explicit disposal, not finalization.
			If disposing AndAlso components IsNot Nothing Then components.Dispose()
			MyBase.Dispose(disposing)
		End Sub

		Private Sub InitializeComponent()
			components = New Container()
		End Sub
	End Class
End Namespace

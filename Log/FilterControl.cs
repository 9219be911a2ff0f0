using System;
using System.Windows;
using System.Windows.Controls;
// Custom Define aria
using Selnevel.Common.Control;
using System.Windows.Media.Animation;

namespace Selnevel.AdminTool.Log
{
	/// <summary>
	/// FilterControl.xaml の相互作用ロジック
	/// </summary>
	public partial class FilterControl
		: UserControl
	{
		#region Implements
		// Event
		public delegate void FilterRunEventHandler(FilterInfo filterInfo);
		/// <summary>
		/// Handlers receive the same FilterInfo instance on every OK click, because it is refilled
		/// in place rather than recreated.
		/// </summary>
		public event FilterRunEventHandler FilterRunEvent = null;
		#endregion

		#region Member
		/// <summary>
		/// フィルタ情報
		/// </summary>
		private FilterInfo filterInfo;
		#endregion

		#region Method
		// constructor
		public FilterControl()
			: base()
		{
			this.InitializeComponent();
			filterInfo = new FilterInfo();
		}

		/// <summary>
		/// OK Button Onclick Event Handler
		/// </summary>
		/// <param name="sender">Event Generater</param>
		/// <param name="e">Event Arguments</param>
		private void BT_Ok_Click(object sender, RoutedEventArgs e)
		{
			// GetFilterValue fails only when both bounds are set and the start is later than the
			// end.
			if (!GetFilterValue())
			{
				LogMessageBox.ShowMessage(
					App.Current.MsgBoxEx,
					LogMessageBox.MessageCode.Warning_LVTooEarlierDate);
				return;
			}

			if (null != FilterRunEvent)
			{
				FilterRunEvent(filterInfo);
			}
		}

		/// <summary>
		/// Get filter set
		/// </summary>
		/// <returns>True if filter set is fine</returns>
		private bool GetFilterValue()
		{
			#region get log type info
			// IsChecked is bool?, so .Value throws if a box is ever left in the indeterminate
			// (null) state.
			if (Control_RadioButton_NoType.IsChecked.Value)	// no type 
			{
				filterInfo.LogType = FilterInfo.LogTypeEnum.TypeFilterNone;
			}
			else if (Control_RadioButton_Type.IsChecked.Value) // type select
			{
				// Only the selected mode's fields are refreshed. LogCode, LogLevel and LogModule
				// keep earlier values when another mode is chosen, and IsInFilter ignores them in
				// that case.
				filterInfo.LogType = FilterInfo.LogTypeEnum.TypeFilterType;
				// Get level info
				FilterInfo.LogLevelEnum levelEnum = FilterInfo.LogLevelEnum.Undefine;

				if (Control_CheckBox_Error.IsChecked.Value)
				{
					levelEnum |= FilterInfo.LogLevelEnum.Error;
				}

				if (Control_CheckBox_Warning.IsChecked.Value)
				{
					levelEnum |= FilterInfo.LogLevelEnum.Warning;
				}

				if (Control_CheckBox_Information.IsChecked.Value)
				{
					levelEnum |= FilterInfo.LogLevelEnum.Information;
				}

				// The checked boxes are ORed together, e.g. Error + Information = 0x5. With none
				// checked the value stays Undefine (0), which IsInFilter treats as no restriction
				// on that axis.
				filterInfo.LogLevel = levelEnum;

				// Get module info
				FilterInfo.LogModuleEnum moduleEnum = FilterInfo.LogModuleEnum.Undefine;

				if (Control_CheckBox_Application.IsChecked.Value)
				{
					moduleEnum |= FilterInfo.LogModuleEnum.Application;
				}

				if (Control_CheckBox_HttpServer.IsChecked.Value)
				{
					moduleEnum |= FilterInfo.LogModuleEnum.HttpServer;
				}

				if (Control_CheckBox_System.IsChecked.Value)
				{
					moduleEnum |= FilterInfo.LogModuleEnum.System;
				}

				filterInfo.LogModule = moduleEnum;
			}
			else // code select
			{
				filterInfo.LogType = FilterInfo.LogTypeEnum.TypeFilterCode;
				// Taken as typed. IsInFilter matches it as a case-insensitive prefix of the log
				// code.
				filterInfo.LogCode = Control_TextBox_LogCode.Text;
			}
			#endregion

			#region Get period info
			if (Control_CheckBox_StartDateAndTime.IsChecked.Value)	// period setting is valid
			{
				filterInfo.HaveStartDateAndTime = true;
				// When unchecked, the old text stays in StartDateAndTime but is ignored because
				// the Have flag is false.
				filterInfo.StartDateAndTime = Control_DateTimeEditSpinControl_StartDateAndTime.Text;
			}
			else
			{
				filterInfo.HaveStartDateAndTime = false;
			}

			if (Control_CheckBox_EndDateAndTime.IsChecked.Value)	// period setting is valid
			{
				filterInfo.HaveEndDateAndTime = true;
				filterInfo.EndDateAndTime = Control_DateTimeEditSpinControl_EndDateAndTime.Text;
			}
			else
			{
				filterInfo.HaveEndDateAndTime = false;
			}

			// if Start Date And Time > End Date And Time
			if (Control_CheckBox_StartDateAndTime.IsChecked.Value)
			{
				// This is a text comparison, so it relies on the spin controls producing text
				// whose order matches time order. Equal start and end pass.
				if (Control_CheckBox_EndDateAndTime.IsChecked.Value
						&& Control_DateTimeEditSpinControl_StartDateAndTime.Text
								.CompareTo(Control_DateTimeEditSpinControl_EndDateAndTime.Text) > 0)
				{
					return false;
				}
			}
			#endregion

			return true;
		}

		/// <summary>
		/// Checked/unchecked handle of Start date Check Box
		/// </summary>
		/// <param name="sender">Event Generater</param>
		/// <param name="e">Event Arguments</param>
		private void StartDateAndTime_Clicked(object sender, RoutedEventArgs e)
		{
			if (Control_CheckBox_StartDateAndTime.IsChecked.Value)
			{
				Control_DateTimeEditSpinControl_StartDateAndTime.IsEnabled = true;
			}
			else
			{
				Control_DateTimeEditSpinControl_StartDateAndTime.IsEnabled = false;
			}
		}

		/// <summary>
		/// Checked/unchecked handle of End date Check Box
		/// </summary>
		/// <param name="sender">Event Generater</param>
		/// <param name="e">Event Arguments</param>
		private void EndDateAndTime_Clicked(object sender, RoutedEventArgs e)
		{
			if (Control_CheckBox_EndDateAndTime.IsChecked.Value)
			{
				Control_DateTimeEditSpinControl_EndDateAndTime.IsEnabled = true;
			}
			else
			{
				Control_DateTimeEditSpinControl_EndDateAndTime.IsEnabled = false;
			}
		}

		/// <summary>
		/// Change type and code
		/// </summary>
		/// <param name="sender">Event Generater</param>
		/// <param name="e">Event Arguments</param>
		private void RB_Clicked(object sender, RoutedEventArgs e)
		{
			// OK button rules: no-type mode always allows OK, code mode needs a non-empty code,
			// and type mode needs at least one of the six boxes checked.
			if (Control_RadioButton_NoType.IsChecked.Value
					|| Control_RadioButton_SetCode.IsChecked.Value)	// No type and Code Radio buttons are Checked
			{
				// Disable icon
				Control_ContentControl_ErrorIcon.ContentTemplate = (DataTemplate)this.FindResource("Icon_LogErrorMiniDisable");
				Control_ContentControl_WarningIcon.ContentTemplate = (DataTemplate)this.FindResource("Icon_LogWarningMiniDisable");
				Control_ContentControl_InformationIcon.ContentTemplate = (DataTemplate)this.FindResource("Icon_LogInfoMiniDisable");

				// Disable Type Grid
				Control_Grid_Types.IsEnabled = false;

				if (Control_RadioButton_SetCode.IsChecked.Value)
				{
					// Enable Code Text Box
					Control_TextBox_LogCode.IsEnabled = true;
					Control_Button_OK.IsEnabled = !(string.IsNullOrEmpty(Control_TextBox_LogCode.Text));
				}
				else
				{
					Control_TextBox_LogCode.IsEnabled = false;
					Control_Button_OK.IsEnabled = true;
				}
			}
			else // Type Radio button is Checked
			{
				// Enable icon
				Control_ContentControl_ErrorIcon.ContentTemplate = (DataTemplate)this.FindResource("Icon_LogErrorMini");
				Control_ContentControl_WarningIcon.ContentTemplate = (DataTemplate)this.FindResource("Icon_LogWarningMini");
				Control_ContentControl_InformationIcon.ContentTemplate = (DataTemplate)this.FindResource("Icon_LogInfoMini");

				// Enable Type Grid
				Control_Grid_Types.IsEnabled = true;

				// Disable Code Text Box
				Control_TextBox_LogCode.IsEnabled = false;

				Control_Button_OK.IsEnabled = !(IsUncheckedAllCheckBox());
			}
		}

		/// <summary>
		/// Control_CheckBox_Checked of check box event
		/// </summary>
		/// <param name="sender">Event Generater</param>
		/// <param name="e">Event Arguments</param>
		private void Control_CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// Any box being checked is enough for OK, so no recount is needed here.
			if (!Control_Button_OK.IsEnabled)
			{
				Control_Button_OK.IsEnabled = true;
			}
		}

		/// <summary>
		/// Control_CheckBox_Unchecked of check box event
		/// </summary>
		/// <param name="sender">Event Generater</param>
		/// <param name="e">Event Arguments</param>
		private void Control_CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			// Unchecking may have cleared the last box, so all six are recounted.
			Control_Button_OK.IsEnabled = !(IsUncheckedAllCheckBox());
		}

		/// <summary>
		/// Is unchecked all check box
		/// </summary>
		/// <returns>true if unchecked all checkbox</returns>
		private bool IsUncheckedAllCheckBox()
		{
			// Level and module boxes count together. One checked box in either group enables OK.
			if (!Control_CheckBox_Error.IsChecked.Value
						&& !Control_CheckBox_Warning.IsChecked.Value
						&& !Control_CheckBox_Information.IsChecked.Value
						&& !Control_CheckBox_Application.IsChecked.Value
						&& !Control_CheckBox_HttpServer.IsChecked.Value
						&& !Control_CheckBox_System.IsChecked.Value)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Control_TextBox_LogCode_TextChanged
		/// </summary>
		/// <param name="sender"> sender</param>
		/// <param name="e">e</param>
		private void Control_TextBox_LogCode_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Only empty text disables OK. A code of spaces is accepted and matched as typed.
			Control_Button_OK.IsEnabled = !(string.IsNullOrEmpty(Control_TextBox_LogCode.Text));
		}
		#endregion
	}
}

/*
 * Shows a Xamarin.Forms page for editing one expense record under a DCR, loading it from the data
 * object `DataObj.DoDCRExp` when the page first appears. `OpenDo` opens the record using
 * `InputPara.OpenMode` and `InputPara.Guid`, then `Fill_1` copies its fields into the controls,
 * and the object stays open while the page is shown. Saving copies the controls back, calls
 * `SaveObj` with `InputPara.DcrGuid` and sets `HasSaved`. The buttons and the back button close
 * the object and leave the page. `InputPara` must be filled before the page first appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SynoRo.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class entDcrExpDt : ContentPage
	{
		#region Declarations

		/// <summary>
		/// Inputs set by the caller; `WorkDoneInfo_Retu` carries the outcome back after the page
		/// closes.
		/// </summary>
		public readonly InputParaObj InputPara;

		/// <summary>
		/// 0 or below means nothing is loaded; 1 means the record is open and shown.
		/// </summary>
		private int m_FormState;
		private DataObj.DoDCRExp m_dtDcrExp;

		#endregion Declarations

		#region Form Handling

		/// <summary>
		/// Works out the next state: from 0 or below it always tries to load; from 1,
		/// `FromCancel_1` true drops to 0 and false reloads. A failed load also gives 0. For
		/// example, at state 1, `MainCall(true)` sets 0, sees `curState` 1 above 0, navigates back
		/// and returns false.
		/// </summary>
		bool MainCall(bool FromCancel_1)
		{
			int newState = 0;
			int curState = m_FormState;
			if(curState <= 0)
				newState = 1;
			if(curState == 1)
				newState = FromCancel_1 ? 0 : 1;

			if(newState == 1 && !MainCall_1())
				newState = 0;

			m_FormState = newState;
			if(m_FormState <= 0 && curState > 0)
				NavigateToBack();

			return m_FormState > 0;
		}

		bool MainCall_1()
		{
			bool keepOpen = false;
			try
			{
				if(!OpenDo())
					return false;
				// `m_FormState` still holds the old state here, so the title is set only on the
				// first load.
				if(m_FormState <= 0)
					lblGkTitle.Text = "DCR Expense Entry Of " + InputPara.DcrDate.ToString("dd/MM/yy");

				if(!Fill_1())
					return false;

				keepOpen = true;
				return true;
			}
			catch(Exception ex)
			{
				DisplayAlert("", ex.Message + "\nError Occurred In MainCall_1().", "Ok");
				return false;
			}
			finally
			{
				// `keepOpen` makes every failure path, including exceptions, close the data
				// object, while a successful load leaves it open for `SaveForm`.
				if(!keepOpen)
					CloseDo(); //closing database object
			}
		}

		bool Fill_1()
		{
			try
			{
				if(!Fill_sfCmbDtExpType())
					return false;

				txtDtTransMode.Text = m_dtDcrExp.TransMode;
				txtDtDocNo.Text = m_dtDcrExp.DocNo;
				dtpkrDtDocDate.Date = m_dtDcrExp.TransDate;
				txtDtAddDesc.Text = m_dtDcrExp.AddDesc;
				// Shown with two decimals, so 12.5 becomes "12.50".
				txtDtAmount.Text = m_dtDcrExp.Amount.ToString("0.00");

				return true;
			}
			catch(Exception ex)
			{
				DisplayAlert("", ex.Message + "\nError Occurred In Fill_1().", "Ok");
				return false;
			}
		}

		bool Fill_sfCmbDtExpType()
		{
			try
			{
				var items = new List<WelbeNia.SelectionItem<int>>();
				items.Add(new WelbeNia.SelectionItem<int>((int)DataObj.ExpenseTypeEnum.PhoneFax, "Phone/Fax"));
				items.Add(new WelbeNia.SelectionItem<int>((int)DataObj.ExpenseTypeEnum.Postage, "Postage"));
				items.Add(new WelbeNia.SelectionItem<int>((int)DataObj.ExpenseTypeEnum.Stationary, "Stationary"));
				items.Add(new WelbeNia.SelectionItem<int>((int)DataObj.ExpenseTypeEnum.CustomerMeet, "Customer Meet"));
				items.Add(new WelbeNia.SelectionItem<int>((int)DataObj.ExpenseTypeEnum.Other, "Other"));

				sfCmbDtExpType.SelectedValuePath = "Id";
				sfCmbDtExpType.DisplayMemberPath = "ItemName";
				sfCmbDtExpType.DataSource = items;
				// Set after `DataSource` so the stored type can be matched among the listed items.
				sfCmbDtExpType.SelectedValue = (int)m_dtDcrExp.ExpType;

				return true;
			}
			catch(Exception ex)
			{
				DisplayAlert("", ex.Message + "\nError Occurred In Fill_sfCmbDtExpType().", "Ok");
				return false;
			}
		}

		#endregion Form Handling

		#region Database/Miscellaneous Handling

		private bool OpenDo()
		{
			try
			{
				m_dtDcrExp = new DataObj.DoDCRExp();
				var errInfo = m_dtDcrExp.OpenObj(InputPara.OpenMode, InputPara.Guid);
				if(errInfo.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
				{
					DisplayAlert("", errInfo.GetErrorString, "Ok");
					return false;
				}
				return true;
			}
			catch(Exception ex)
			{
				DisplayAlert("", ex.Message + "\nError Occurred In OpenDo().", "Ok");
				return false;
			}
		}

		private void CloseDo()
		{
			try
			{
				// The null check and the reset below let this run more than once, from the back
				// button, `NavigateToBack` and `MainCall_1`, without failing.
				if(m_dtDcrExp == null)
					return;
				m_dtDcrExp.CloseObj();
				m_dtDcrExp = null;
			}
			catch
			{
			}
		}

		private bool SaveForm()
		{
			try
			{
				// With nothing selected, `ExpType` keeps the value it was loaded with.
				if(sfCmbDtExpType.SelectedItem != null)
					m_dtDcrExp.ExpType = (DataObj.ExpenseTypeEnum)WelbeNia.NullTo.Int32(sfCmbDtExpType.SelectedValue);

				m_dtDcrExp.TransMode = txtDtTransMode.Text;
				m_dtDcrExp.TransDate = dtpkrDtDocDate.Date;
				m_dtDcrExp.DocNo = txtDtDocNo.Text;
				m_dtDcrExp.Amount = WelbeNia.NullTo.Dbl(txtDtAmount.Text);
				m_dtDcrExp.AddDesc = txtDtAddDesc.Text;

				var errInfo = m_dtDcrExp.SaveObj(InputPara.DcrGuid);
				if(errInfo.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
				{
					DisplayAlert("", errInfo.GetErrorString, "Ok");
					return false;
				}
				// Set only after a save with no error state.
				InputPara.WorkDoneInfo_Retu.HasSaved = true;
				return true;
			}
			catch(Exception ex)
			{
				DisplayAlert("", ex.Message + "\nError Occurred In SaveForm().", "Ok");
				return false;
			}
		}

		private void NavigateToBack()
		{
			try
			{
				CloseDo();
				// Skips the pop when the page is no longer on the stack, so a page already removed
				// is not popped again.
				if(!Navigation.NavigationStack.Contains(this))
					return;
				Navigation.PopAsync();

				// Blocks further input while the pop completes.
				IsEnabled = false;
			}
			catch
			{
			}
		}

		#endregion Database/Miscellaneous Handling

		public entDcrExpDt()
		{
			InitializeComponent();
			InputPara = new InputParaObj();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Re-enabled on each appearance, since leaving the page disables it.
			IsEnabled = true;

			if(m_FormState <= 0)
				MainCall(false);

			// `MainCall` navigates back only from a loaded state, so a failed first load (from
			// state 0) is handled here.
			if(m_FormState <= 0)
				NavigateToBack();
		}

		protected override bool OnBackButtonPressed()
		{
			IsEnabled = false;
			CloseDo();
			return base.OnBackButtonPressed();
		}

		private void btnDtDo_Clicked(object sender, EventArgs e)
		{
			// Both buttons share this handler. Only the save button saves, and a failed save keeps
			// the page open.
			if(sender == btnDtDoSave)
			{
				if(!SaveForm())
					return;
			}

			NavigateToBack();
		}

		#region InputPara Class

		public class InputParaObj
		{
			public readonly WorkDoneInfo WorkDoneInfo_Retu = new WorkDoneInfo();

			#region Main Input Parameters

			public string Guid;
			public string DcrGuid;
			public DateTime DcrDate;
			public DataObj.DoOpenMode OpenMode;

			#endregion Main Input Parameters

			public class WorkDoneInfo
			{
				public bool HasSaved;
			}
		}

		#endregion InputPara Class
	}
}

using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Brirarel.UIControls.ViewHolders;
using Core.Common.UserScenarios;

namespace Brirarel.UIControls.Adapters
{
	/// <summary>
	/// Rows of a camera's user scenarios, each showing the scenario's name.
	/// </summary>
	public class UserScenariosAdapter : RecyclerView.Adapter
	{
		public UserScenariosAdapter(List<UserScenario> userScenarios)
		{
			UserScenarios = userScenarios;
		}

		/// <summary>
		/// Raised with the tapped row's view; its adapter position gives the scenario.
		/// </summary>
		public event Action<View> UserScenarioSelected;

		public List<UserScenario> UserScenarios { get; }

		public override int ItemCount => UserScenarios.Count;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.bottom_sheet_item, parent, false);
			var holder = new BottomSheetItemsDialogViewHolder(itemView);
			holder.ItemClicked += view => UserScenarioSelected?.Invoke(view);
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			((BottomSheetItemsDialogViewHolder)holder).ItemText.Text = UserScenarios[position].Name;
		}
	}
}

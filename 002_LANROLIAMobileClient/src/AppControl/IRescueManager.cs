/*
 * Exposes the rescue state: change-notifying collections of first-aider and tool info, plus the
 * site's location and address.
 */
using System.Collections.ObjectModel;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.LocationManagement;

namespace LANROLIA.MobileClient.AppControl
{
	public interface IRescueManager
	{
		ObservableCollection<RescueManagerFirstAiderInfo> FirstAiderInfos { get; }

		ObservableCollection<RescueManagerToolInfo> ToolInfos { get; }

		LocationPoint SiteLocation { get; }

		LocationAddress SiteAddress { get; }
	}
}

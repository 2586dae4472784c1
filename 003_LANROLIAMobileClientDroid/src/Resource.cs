// The app's own resources (Resources/drawable and Resources/raw of this project) by the ids aapt gives
// them; the alarm sounds are looked up by name (ConfigurationManager.AvailableAlarmSounds) through
// reflection on Raw, so each sound has a field named exactly like its file.
#pragma warning disable 1591

namespace LANROLIA.MobileClient
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int sysicon = 2131230720;

			private Drawable()
			{
			}
		}

		public partial class Raw
		{
			// aapt resource value: 0x7f100000
			public const int alarm_beeper = 2131755008;

			// aapt resource value: 0x7f100001
			public const int alarm_bell = 2131755009;

			// aapt resource value: 0x7f100002
			public const int alarm_siren = 2131755010;

			private Raw()
			{
			}
		}
	}
}
#pragma warning restore 1591

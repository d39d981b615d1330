/*
 * A settings object that AppSettingsManager fills from device preferences and writes back, one key
 * per property. LastShowViewId is obsolete and kept only for migration, because the last view is
 * now remembered per server. It is still read and written under the "last_shown_grid_id" key.
 */
using System;
using System.Xml.Serialization;
using Common.Helpers;
using Core.Helpers.Helpers;

namespace Core.Helpers.Settings
{
	public class AppSettings
	{
		/// <summary>
		/// с версии 3.3 последний вид запоминается для каждого сервера свой.
		/// оставлено для миграции
		/// </summary>
		[Obsolete("с версии 3.3 последний вид запоминается для каждого сервера свой. оставлено для миграции")]
		public Guid LastShowViewId { get; set; }

		public int LastSelectedServersTab { get; set; }
		public bool IsViewsPanelVisible { get; set; }
		public string AutoConnectionServerId { get; set; }
		public bool IsSilentMode { get; set; }
        public bool HideBar { get; set; }
		public bool WakeLock { get; set; }
		public Language Language { get; set; }
		public bool IsYandexMetricaEnabled { get; set; }
		public bool IsFirstRun { get; set; }
		public bool IsVideoBufferingEnabled { get; set; }
	}
}

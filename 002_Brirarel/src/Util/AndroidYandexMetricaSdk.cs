using System;
using System.Collections.Generic;
using Core.Helpers.YandexMetrica;

namespace Brirarel.Util
{
	/// <summary>
	/// Hands the shared reporter's events and errors to the activated AppMetrica SDK.
	/// </summary>
	internal class AndroidYandexMetricaSdk : IYandexMetricaSdk
	{
		public void ReportEvent(string eventName, IDictionary<string, string> parameters)
		{
			if (parameters == null)
			{
				YandexMetricaPCL.YandexMetrica.Implementation.ReportEvent(eventName);
			}
			else
			{
				YandexMetricaPCL.YandexMetrica.Implementation.ReportEvent(eventName, parameters);
			}
		}

		public void ReportError(string message, Exception exception)
		{
			YandexMetricaPCL.YandexMetrica.Implementation.ReportError(message, exception);
		}
	}
}

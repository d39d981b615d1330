using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Core.Helpers.Network;

namespace Core.Helpers.ArchiveTimeline.ArchiveFragments
{
    public class ArchiveFragmentsFetcher : IArchiveFragmentsProvider
    {
        #region Private Fields

        private readonly ArchiveFragmentsRequestParameters _archiveFragmentsRequestParameters;
        private readonly IHttpClient _httpClient;

        /// <summary>
        /// Fixed day-first format with milliseconds; formatted with the invariant culture, and the
        /// server must parse this same layout.
        /// </summary>
        private const string DateTimeFormat = "dd.MM.yyyy H:mm:ss.fff";

        #endregion

        #region .Ctor

        public ArchiveFragmentsFetcher(ArchiveFragmentsRequestParameters archiveFragmentsRequestParameters,
                                       IHttpClient httpClient)
        {
            _archiveFragmentsRequestParameters = archiveFragmentsRequestParameters;
            _httpClient = httpClient;
        }

        #endregion

        #region Public Methods

        public Task<string> FetchArchiveFragmentsAsync(DateTime fromTime,
                                                       DateTime toTime)
        {
            // Wrapped in Task.Run so URL building and the request start off the calling thread.
            return Task.Run(async () =>
            {
                var requestUri = CreateArchiveFragmentsRequestUri(fromTime, toTime);

                var login = _archiveFragmentsRequestParameters.Login;
                var password = _archiveFragmentsRequestParameters.Password;
                // Only the exact user type "ActiveDirectory" selects Windows authentication.
                var isWindowsAuth = _archiveFragmentsRequestParameters.UserType == "ActiveDirectory";

                return await _httpClient.GetStringAsync(requestUri,
                                                        login,
                                                        password,
                                                        isWindowsAuth,
                                                        MimeType.NotSpecified);
            });
        }

        /// <summary>
        /// The server's answer for the range read as a fragments list; an answer that is no
        /// fragments list fails. requestTime stands in for a request time the answer lacks.
        /// </summary>
        public async Task<FragmentsList> GetArchiveFragmentsAsync(DateTime fromTime,
                                                                  DateTime toTime,
                                                                  DateTime requestTime)
        {
            var xmlStr = await FetchArchiveFragmentsAsync(fromTime, toTime);
            var fragmentsList = string.IsNullOrEmpty(xmlStr) ? null : new ArchiveFragmentsDeserializer(xmlStr).Deserialize();
            if (fragmentsList == null)
                throw new InvalidDataException($"No archive fragments in the server's answer: {xmlStr}");

            if (fragmentsList.FragmentsRequestTime == default(DateTime))
                fragmentsList.FragmentsRequestTime = requestTime;

            return fragmentsList;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Формирует адрес ресурса для запроса на сервер для получения фрагментов
        /// </summary>
        /// <param name="fromTime">Запрашиваемое время начала</param>
        /// <param name="toTime">запрашиваемое время конца</param>
        /// <returns>Полный URL ресурса для запроса на сервер для получения фрагментов</returns>
        private string CreateArchiveFragmentsRequestUri(DateTime fromTime, DateTime toTime)
        {
            var serverUrl = _archiveFragmentsRequestParameters.ServerUrl;
            var channelId = _archiveFragmentsRequestParameters.ChannelId;
            var fromTimeStr = fromTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            var toTimeStr = toTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            var userType = _archiveFragmentsRequestParameters.UserType;

            // Values are inserted without URL encoding; the date strings contain a space and
            // colons.
            return $"{serverUrl}/archivefragments?channelid={channelId}&fromtime={fromTimeStr}&totime={toTimeStr}&usertype={userType}";
        }

        #endregion
    }
}

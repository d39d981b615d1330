namespace Core.Helpers.Network
{
    using System.IO;
    using System.Net;

    /// <summary>
    /// Предоставляет методы-расширения для <see cref="WebResponse"/>.
    /// </summary>
    public static class WebResponseExtensions
    {
        /// <summary>
        /// Получает строку-ответ из объекта типа <see cref="WebResponse"/>.
        /// </summary>
        public static string GetResponseString(this WebResponse response)
        {
            try
            {
                if (response == null)
                {
                    return string.Empty;
                }

                // A null response or any read failure yields an empty string, so callers cannot
                // tell an empty body from an error.
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Logging;
using Core.Helpers.Storage;

namespace Core.Helpers.SmartAssistant.Communication
{
    /// <summary>
    /// Класс отвечает за отправку keepalive запросов в SmartAssistant сервер
    /// </summary>
    internal class SmartAssistantConnectionKeeper : IDisposable
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly ServerConnectionParams _connectionParameters;
        private readonly Task _keepaliveSendingTask;
        private readonly ILogger _logger;

        /// <summary>
        /// The task is only created here. Start begins the loop.
        /// </summary>
        public SmartAssistantConnectionKeeper(IServer server,ILogger logger)
        {
            _logger = logger;
            var smartAssistantConnectionApiAddress = server.IpAddress + "/connecttosmartassistant";
            _connectionParameters = new ServerConnectionParams(smartAssistantConnectionApiAddress, server.User, server.Password, false);
            // The loop itself stops on the token that Dispose cancels.
            _keepaliveSendingTask = new Task(SendKeepaliveInLoop, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Завершает цикл отправки keepalive запросов
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Запускает цикл отправки keepalive запросов
        /// </summary>
        public void Start()
        {
            _keepaliveSendingTask.Start();
        }

        /// <summary>
        /// Sends one request every 60 000 ms, that is once a minute. HttpRequestException and a
        /// request timeout are logged and the loop goes on. Any other unexpected error is logged
        /// and ends the loop for good.
        /// </summary>
        private async void SendKeepaliveInLoop()
        {
            try
            {
                var cancellationToken = _cancellationTokenSource.Token;
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        using var messageResponse =
                            await SharedLogic.SharedHttpClient.GetAsync(_connectionParameters.Url, _connectionParameters);
                        // A 404 or 400 answer ends the loop for good. It is not retried.
                        if (messageResponse.StatusCode == System.Net.HttpStatusCode.NotFound || 
                            messageResponse.StatusCode == System.Net.HttpStatusCode.BadRequest
                           )
                        {
                            //если отправка keepalive запросов не поддерживается сервером - завершаем цикл
                            return;
                        }
                    }
                    catch (Exception e) when (e is HttpRequestException ||
                                              (e is OperationCanceledException && !cancellationToken.IsCancellationRequested))
                    {
                        _logger.LogError(e, "a6514383-ac98-472a-ac08-8498771ffa79", "Smart assistant keepalive error");
                    }

                    // The delay observes the token, so Dispose ends the wait with
                    // OperationCanceledException, which is swallowed below.
                    await Task.Delay(60 * 1000, cancellationToken);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "3e504cb0-acf8-4ecc-bd00-faa21643db2e", "The critical error occurred while keepalive sending. Keepalive loop will be stopped.");
            }
        }
    }
}

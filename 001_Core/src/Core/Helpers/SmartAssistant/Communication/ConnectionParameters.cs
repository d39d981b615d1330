using Core.Helpers.Rebranding;
using Core.Helpers.Storage;

namespace Core.Helpers.SmartAssistant.Communication
{
    /// <summary>
    /// All values are read from the server once, in the constructor. Later changes to the server
    /// object do not reach this instance.
    /// </summary>
    public class ConnectionParameters
    {
        public ConnectionParameters(string smartAssistantAddress, string userId, IServer server, string devicePushToken,
            string platformName, Brand brand)
        {
            SmartAssistantAddress = smartAssistantAddress;
            // SystemToken is the server config ID in text form, and ServerId is the server ID in
            // text form.
            SystemToken = server.ServerConfig.ConfigId.ToString();
            ServerId = server.ServerConfig.ServerId.ToString();
            UserId = userId;
            UserName = server.User;
            PasswordHash = server.Password;
            DevicePushToken = devicePushToken;
            PlatformName = platformName;
            Brand = brand;
            IsActiveDirectoryUser = server.IsActiveDirectoryUser;
        }
        
        /// <summary>
        /// Адрес SA в сети
        /// </summary>
        public string SmartAssistantAddress { get; }

        /// <summary>
        /// ID пользователя
        /// </summary>
        public string UserId { get; }
        
        /// <summary>
        /// Токен системы
        /// </summary>
        public string SystemToken { get; }
        
        /// <summary>
        /// ID сервера
        /// </summary>
        public string ServerId { get; }
        
        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; }
        
        /// <summary>
        /// Хэш пароля
        /// </summary>
        public string PasswordHash { get; }
        
        /// <summary>
        /// Пуш токен 
        /// </summary>
        public string DevicePushToken { get; }
        
        /// <summary>
        /// Платформа устройства
        /// </summary>
        public string PlatformName { get; }
        
        /// <summary>
        /// Компания
        /// </summary>
        public Brand Brand { get; }

        /// <summary>
        /// Пользователь является аккаунтом Active Directory
        /// </summary>
        public bool IsActiveDirectoryUser { get; }
    }
}

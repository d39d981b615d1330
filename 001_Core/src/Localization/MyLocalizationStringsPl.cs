/*
 * Supplies the Polish text of the user interface as read-only properties, with Language giving the
 * code "Pl". Each getter returns a fixed literal, and the class holds no state. A few texts join
 * parts with System.Environment.NewLine, so they break onto two lines with the platform's
 * separator. Several texts begin or end with a space or punctuation, so they read correctly when
 * joined with other text.
 */
namespace Localization
{
    public class MyLocalizationStringsPl
    {
        /// <summary>
        /// Expression-bodied, so it returns the same literal on every call.
        /// </summary>
        public string Language => "Pl";

        public string DemoServerName
        {
            get { return "Brirarel demo"; }
        }

        public string Version
        {
            // The version number is part of the literal and is not read from the assembly, so it
            // changes only when this text is edited.
            get { return "Wersja: 1.12.23"; }
        }

        public string Screenshot
        {
            get { return "Zrzut ekranu"; }
        }

        /// <summary>
        /// Speed01 to Speed20 are playback speed labels. Of these, only Speed05, Speed1 and Speed2
        /// add a Polish word in parentheses. The Short variants give the bare factor.
        /// </summary>
        public string Speed01
        {
            get { return "0.1x"; }
        }

        public string Speed02
        {
            get { return "0.2x"; }
        }

        public string Speed05Short
        {
            get { return "0.5х"; }
        }

        public string Speed1Short
        {
            get { return "1х"; }
        }

        public string Speed2Short
        {
            get { return "2х"; }
        }

        public string Speed05
        {
            get { return "0.5х (wolniej)"; }
        }

        public string Speed1
        {
            get { return "1х (normalnie)"; }
        }

        public string Speed2
        {
            get { return "2х (szybciej)"; }
        }

        public string Speed5
        {
            get { return "5x"; }
        }

        public string Speed10
        {
            get { return "10x"; }
        }

        public string Speed20
        {
            get { return "20x"; }
        }

        public string LastFrame
        {
            // Built by concatenation with the line separator, so a new string is made on every
            // call.
            get { return "Ostatnie" + System.Environment.NewLine + "frame"; }
        }
        public string ArchiveDisable
        {
            get { return "Nagrywanie archiwum jest wyłączone dla tej kamery"; }
        }

        public string NoAccessToArchive
        {
            get { return "Dostęp do archiwum jest zabroniony"; }
        }
        public string SwitchVideoStream
        {
            get { return "Przełącz strumień wideo"; }
        }

        public string NotRotate
        {
            get
            {
                // Message about rotation not being available during H.264 playback.
                return "Obracanie nie jest dostępne przy odtwarzaniu H.264";
            }
        }

        public string UnknownServerName
        {
            get { return "Nieznany serwer"; }
        }

        public string SelectionDate
        {
            get { return "Wybór daty"; }
        }

        public string SelectionDateTime
        {
            get { return "Wybór daty i czasu"; }
        }

        public string Done
        {
            get { return "Zrobione"; }
        }

        public string Date
        {
            get { return "Data"; }
        }

        public string Time
        {
            get { return "Czas"; }
        }

        public string StopArchive
        {
            get { return "Zatrzymano odtwarzanie z archiwum"; }
        }

        public string SelectionTime
        {
            get { return "Wybór czasu"; }
        }

        public string SelectionSpeed
        {
            get { return "Wybór prędkości"; }
        }

        public string ResetLanguage
        {
            get { return "Zrestartuj aplikację aby zmienić język"; }
        }

        public string RequestPTZ
        {
            // Prompt for requesting the camera's PTZ capabilities; NoPTZ is the matching failure
            // text.
            get { return "Pobierz informację o możliwościach PTZ kamery"; }
        }

        public string NoPTZ
        {
            get { return "Nie można pobrać informacji o możliwościach PTZ"; }
        }

        public string FocusFarTitle
        {
            // FocusFarTitle and FocusNearTitle are headings; FocusNear and FocusFar are the
            // shorter button texts.
            get { return "Ostrość: dalej"; }
        }

        public string FocusNearTitle
        {
            get { return "Ostrość: bliżej"; }
        }

        public string FocusNear
        {
            get { return "Przód ostrości"; }
        }

        public string FocusFar
        {
            get { return "Tył ostrości"; }
        }

        public string Autofocus
        {
            get { return "Automatyczna ostrość"; }
        }

        public string MoveToShort
        {
            get { return "Idź do"; }
        }

        public string MoveTo
        {
            // Ends with a space, so Activate or Deactivate can follow directly and form one
            // phrase.
            get { return "Funkcja Idź do "; }
        }

        public string Activate
        {
            get { return "aktywowane"; }
        }

        public string Deactivate
        {
            get { return "deaktywowane"; }
        }

        public string Home
        {
            get { return "Domyślny stan"; }
        }

        public string Execute
        {
            // Ends with a space, which separates it from any name appended after it.
            get { return "Wykonaj "; }
        }

        public string Presets
        {
            get { return "Presety"; }
        }

        //Help
        public string TechnicalSupport
        {
            get { return "Wsparcie techniczne"; }
        }

        public string TechnicalSupportRequest
        {
            get { return "E-mail wsparcia technicznego"; }
        }

        public string EmailTheme
        {
            get { return "Brirarel Android. Technical Support Request"; }
        }

        public string GoodMorning
        {
            get { return "Dear technical support,"; }
        }

        public string HelpToSolveProblem
        {
            get { return "I ask you to help me solve a problem ..."; }
        }

        public string AppropriateSuggestion
        {
            get { return "I would also like to offer an appropriate suggestion ..."; }
        }

        public string MultiPicture
        {
            get { return "Widok wielu kamer"; }
        }

        public string Perm
        {
            get { return "Perm"; }
        }

        public string Novosibirsk
        {
            get { return "Novosibirsk"; }
        }

        public string PlayArchive
        {
            // Joined in order, PlayArchive, Forward, Speed, a number and X give "Odtwarzanie z
            // archiwum do przodu, prędkość 2x". Backward fits in place of Forward.
            get { return "Odtwarzanie z archiwum "; }
        }

        public string Forward
        {
            get { return "do przodu"; }
        }

        public string Backward
        {
            get { return "do tyłu"; }
        }

        public string Speed
        {
            // Starts with a comma and a space, so it follows a direction word with no extra
            // separator.
            get { return ", prędkość "; }
        }

        public string X
        {
            get { return "x"; }
        }

        public string Archive
        {
            // Ends with a colon and a space, so a value can follow on the same line.
            get { return "ARCHIWUM: "; }
        }

        public string ArchiveMenu
        {
            get { return "Archiwum"; }
        }

        //Server add
        public string ServerAdd
        {
            get { return "Dodaj serwer"; }
        }

        public string ServerDefaultName
        {
            get { return "Nowy serwer"; }
        }

        public string ChangeServer
        {
            get { return "Modyfikacja serwera"; }
        }

        public string ServerAddition
        {
            get { return "Dodawanie serwera"; }
        }

        public string ServerInfo
        {
            get { return "Informacje o serwerze:"; }
        }

        public string ServerName
        {
            get { return "Nazwa serwera"; }
        }

        public string InputServerName
        {
            get { return "Wprowadź nazwę serwera"; }
        }

        public string Address
        {
            get { return "Adres"; }
        }

        public string InputServerAddress
        {
            get { return "Wprowadź adres"; }
        }

        public string Port
        {
            get { return "Port"; }
        }

        public string InputServerPort
        {
            get { return "Wprowadź numer portu"; }
        }

        public string UserInfo
        {
            get { return "Informacje o użytkowniku:"; }
        }

        public string Login
        {
            get { return "Login"; }
        }

        public string InputUserLogin
        {
            get { return "Wprowadź login"; }
        }

        public string Password
        {
            get { return "Hasło"; }
        }

        public string InputUserPassword
        {
            get { return "Wprowadź hasło"; }
        }

        public string ConnectingServer
        {
            get { return "Łączenie z serwerem"; }
        }

        public string LongPress
        {
            // Starts with a line break, so when appended to another message it begins a new line.
            get { return System.Environment.NewLine + "Użyj długiego naciśnięcia aby skonfigurować serwer"; }
        }

        public string ConnectionServerErrorLong
        {
            // Two sentences joined by the line separator, so each shows on its own line.
            get { return "Serwer BRIRAREL jest niedostępny lub brak połączenia z siecią." + System.Environment.NewLine + "Use long press to configure the server."; }
        }

        public string ConnectionServerError
        {
            // Four forms of the server-unavailable message share a first sentence. This one asks
            // before adding. EditingServerError asks before saving, ConnectionServerErrorShot has
            // no question, and ConnectionServerErrorLong adds a second line.
            get { return "Serwer BRIRAREL jest niedostępny lub brak połączenia z sieciami. Czy na pewno dodać serwer?"; }
        }

        public string EditingServerError
        {
            get { return "Serwer BRIRAREL jest niedostępny lub brak połączenia z sieciami. Czy na pewno zapisać ustawienia?"; }
        }

        public string ConnectionServerErrorShot
        {
            get { return "Serwer BRIRAREL jest niedostępny lub brak połączenia z sieciami."; }
        }

        /// <summary>
        /// The only virtual member here, so a derived class can replace this text; all other
        /// properties are fixed.
        /// </summary>
        public virtual string CameraNotFound
        {
            get { return "Nie znaleziono kanału."; }
        }

        public string AddServerQuestion
        {
            get { return "Czy na pewno dodać serwer?"; }
        }

        public string EditServerQuestion
        {
            get { return "Czy na pewno zapisać zmiany?"; }
        }

        public string RemoveServer
        {
            // Ends with a space so a server name can follow; no question mark is included.
            get { return "Czy na pewno usunąć serwer "; }
        }

        public string Info
        {
            get { return "Informacje"; }
        }

        public string GoBack
        {
            get { return "Naciśnij przycisk wstecz ponownie, aby zakończyć aplikację"; }
        }

        public string Exit
        {
            get { return "Wyjście"; }
        }

        //Показываемые варианты картинки
        public string Cameras15
        {
            // Polish plurals: "kamery" for 2 and 4, "kamer" for 6, 8 and 15. Any new count must
            // follow the same rule.
            get { return "15 kamer"; }
        }

        public string Cameras8
        {
            get { return "8 kamer"; }
        }

        public string Cameras6
        {
            get { return "6 kamer"; }
        }

        public string Cameras4
        {
            get { return "4 kamery"; }
        }

        public string Cameras2
        {
            get { return "2 kamery"; }
        }

        public string SelectGrid
        {
            get { return "Wybierz siatkę:"; }
        }

        public string SelectionGrid
        {
            get { return "Wybór siatki"; }
        }

        public string Views
        {
            get { return "Widoki"; }
        }

        public string NewView
        {
            get { return "Nowy widok"; }
        }

        public string Lock
        {
            get { return "Zablokowane"; }
        }

        public string RemoveView
        {
            get { return "Czy na pewno usunąć widok?"; }
        }

        public string ConnectToServer
        {
            get { return "Połącz z serwerem"; }
        }

        public string NoCamerasInView
        {
            get { return "Wybrany widok jest pusty. Czy chcesz go wypełnić?"; }
        }

        public string View1
        {
            get { return "Widok 1"; }
        }

        public string View2
        {
            get { return "Widok 2"; }
        }

        public string View3
        {
            get { return "Widok 3"; }
        }

        public string InputViewName
        {
            get { return "Wprowadź nazwę widoku"; }
        }

        public string ViewMenu
        {
            get { return "Menu widoku"; }
        }

        public string AddView
        {
            get { return "Dodaj widok"; }
        }

        public string AddCamera
        {
            get { return "Dodaj kamerę"; }
        }

        public string MyView
        {
            get { return "Mój widok"; }
        }

        //Глобальные
        public string NoViewName
        {
            get { return "Nie wprowadzono nazwy widoku"; }
        }

        public string NoCamerasAdd
        {
            get { return "Nie dodano kamery"; }
        }

        public string AddCameraError1
        {
            // AddCameraError1 and AddCameraError2 frame a number: AddCameraError1 + "3" +
            // AddCameraError2 reads "Nie można dodać 3 kolejnych kamer do tej siatki".
            get { return "Nie można dodać "; }
        }

        public string AddCameraError2
        {
            get { return " kolejnych kamer do tej siatki"; }
        }

        //FullscreenImage
        public string PreView
        {
            get { return "Podgląd"; }
        }

        public string See
        {
            get { return "Oglądaj"; }
        }

        public string ErrorPort
        {
            get { return "Użyj portu serwera BRIRAREL. "; }
        }

        public string NoRightsToConnect
        {
            get { return "Ten użytkownik nie ma uprawnień do łączenia się z serwerem. "; }
        }

        public string AccessDenied
        {
            get { return "Dostęp zabroniony."; }
        }

        public string ServerNotConfigured
        {
            get { return "Serwer nieskonfigurowany."; }
        }

        public string Notification
        {
            get { return "Powiadomienie"; }
        }

        public string Warning
        {
            get { return "Ostrzeżenie"; }
        }

        public string Error
        {
            get { return "Błąd"; }
        }

        public string AuthenticationError
        {
            get { return "Błąd uwierzytelnienia."; }
        }

        public string SessionLimitExcessErrorMsg
        {
            get { return "Przekroczony został limit jednoczesnych połączeń tego użytkownika."; }
        }

        public string SessionTimePeriodBanErrorMsg
        {
            get { return "W tej chwili użytkownik nie może połączyć się z chmurą."; }
        }

        public string InputError
        {
            get { return "Błąd wejścia"; }
        }

        public string InputIncorrect
        {
            get { return "Nieprawidłowe dane wejścia"; }
        }

        public string InputFps
        {
            // Ends with a space, so the valid range or a number can follow.
            get { return "Wprowadź prawidłowy numer "; }
        }

        public string PleaseWait
        {
            get { return "Proszę czekać"; }
        }

        public string NoConnect
        {
            // Joined with the line separator into two lines, like LastFrame and NoAuthorization.
            get { return "Połączenie" + System.Environment.NewLine + "brakuje"; }
        }

        public string ConnectionRefusedError
        {
            get { return "Odmowa połączenia. "; }
        }

        //Settings
        public string SaveChanges
        {
            get { return "Zapisz zmiany"; }
        }

        public string Image
        {
            get { return "Obraz"; }
        }

        public string Automatic
        {
            // Returns the same text as Auto; each is a separate literal, so editing one does not
            // change the other.
            get { return "Automatycznie"; }
        }

        public string Portrait
        {
            get { return "Pionowa"; }
        }

        public string Landscape
        {
            get { return "Pozioma"; }
        }

        public string Orientation
        {
            get { return "Orientacja"; }
        }

        public string SetOrientation
        {
            get { return "Wybierz orientację"; }
        }

        public string SetInterfaceOrientation
        {
            get { return "Ustawienia orientacji interfejsu"; }
        }

        public string Other
        {
            get { return "Inne ustawienia"; }
        }

        public string Reset
        {
            get { return "Zresetuj wszystkie ustawienia"; }
        }

        public string ResetDialog
        {
            get { return "Czy na pewno zresetować wszystkie ustawienia?"; }
        }

        public string ResetSummary
        {
            get { return "Zresetuj wszystkie ustawienia i przywróć ustawienia domyślne"; }
        }

        public string GpuAcceleration
        {
            // GpuAcceleration and GpuAccelerationSummary return identical text.
            get { return "Użyj kodeka H.264"; }
        }

        public string GpuAccelerationSummary
        {
            get { return "Użyj kodeka H.264"; }
        }

        public string Settings
        {
            get { return "Ustawienia"; }
        }

        public string Servers
        {
            get { return "Serwery"; }
        }

        public string Name
        {
            get { return "Nazwa "; }
        }

        public string Options
        {
            get { return "Opcje"; }
        }

        public string CameraNotSelected
        {
            get { return "Nie wybrano kamery"; }
        }

        public string About
        {
            get { return "O Brirarel"; }
        }

        public string FullScreen
        {
            get { return "Pełny ekran"; }
        }

        public string HideBar
        {
            get { return "Ukryj pasek"; }
        }

        public string FullScreenSummary
        {
            get { return "Ukryj pasek stanu"; }
        }

        public string Proportion
        {
            get { return "Proporcje"; }
        }

        public string FrameProportion
        {
            get { return "Proporcje ramki wideo"; }
        }

        public string SetProportionMode
        {
            get { return "Wybierz tryb proporcji"; }
        }

        public string Auto
        {
            get { return "Automatycznie"; }
        }

        public string Save
        {
            get { return "Zapisz"; }
        }

        public string NotSave
        {
            get { return "Nie zapisuj"; }
        }

        public string NotSleep
        {
            // NotSleep and NotSleepLong return identical text; NotSleepSummary holds the longer
            // explanation.
            get { return "Czuwaj"; }
        }

        public string NotSleepLong
        {
            get { return "Czuwaj"; }
        }

        public string NotSleepSummary
        {
            get { return "Automatyczna blokada jest wyłączona. Uwaga: duże zużycie energii"; }
        }

        public string Fps
        {
            get { return "Częstotliwość klatek"; }
        }

        public string FpsSummary
        {
            get { return "Klatki na sekundę"; }
        }

        public string FpsTitle
        {
            // The range 1-30 exists only in this text; nothing in this class checks entered
            // values.
            get { return "Klatki na sekundę (1-30)"; }
        }

        public string FpsTitleMulti
        {
            // The multi-camera limit 1-10 is likewise only text.
            get { return "Klatki na sekundę (1-10)"; }
        }

        public string Ok
        {
            get { return "OK"; }
        }

        public string Cancel
        {
            get { return "Anuluj"; }
        }

        public string Edit
        {
            get { return "Zmień"; }
        }

        public string Connect
        {
            get { return "Połącz"; }
        }

        public string Disconnect
        {
            get { return "Rozłącz"; }
        }

        public string Remove
        {
            get { return "Usuń"; }
        }

        public string Back
        {
            get { return "Cofnij"; }
        }

        public string Zoom
        {
            get { return "Powiększenie"; }
        }

        public string SaveFrame
        {
            get { return "Zapisz ramkę"; }
        }

        public string SaveToGallery
        {
            get { return "Zapisano w galerii"; }
        }

        public string Yes
        {
            get { return "Tak"; }
        }

        public string No
        {
            get { return "Nie"; }
        }

        public string SelectLanguage
        {
            get { return "Wybierz język:"; }
        }

        public string SelectOrientation
        {
            get { return "Wybierz orientację:"; }
        }

        public string Select
        {
            get { return "Wybierz tryb:"; }
        }

        public string Russian
        {
            // Language names are written in their own language, not in Polish.
            get { return "Русский"; }
        }

        public string English
        {
            get { return "English"; }
        }

        public string LanguageCaption
        {
            get { return "Język"; }
        }

        public string SetLanguage
        {
            get { return "Wybierz język"; }
        }

        public string LanguageSummary
        {
            get { return "Ustawienia języka"; }
        }

        public string MyLocalization
        {
            get { return "Lokalizacja"; }
        }

        public string ScreenshotsAreNotAvaible
        {
            // Says screenshots work only while an MJPEG stream is playing.
            get { return "Zrzuty ekranu dostępne tylko podczas odtwarzania strumienia wideo Mjpeg"; }
        }

        public string OnGuard
        {
            get { return "Ochrona"; }
        }

        public string UseSsl
        {
            get { return "Bezpieczne połączenie"; }
        }

        public string UseActiveDirectory
        {
            get { return "Użytkownik Active Directory"; }
        }

        public string SslPort
        {
            get { return "Port SSL"; }
        }

        public string NoAuthorization
        {
            // Two lines joined by the platform line separator.
            get { return "Nie" + System.Environment.NewLine + "autoryzacji"; }
        }

        public string MobileDevicesAreNotAllowedError
        {
            get { return "Connecting mobile devices is forbidden. "; }
        }

        public string Selected
        {
            get { return "Selected:"; }
        }

        public string AlphabeticOrder
        {
            get { return "alphabetically"; }
        }

        public string ConfigurationOrder
        {
            get { return "by configuration order"; }
        }

        public string Sorting
        {
            get { return "Sort cameras:"; }
        }

        public string ClearSelection
        {
            get { return "Deselect cameras?"; }
        }

        public string Cameras
        {
            get { return "Cameras"; }
        }

        public string ServersList
        {
            get { return "Servers"; }
        }

        public string ChooseCamera
        {
            get { return "Choose"; }
        }

        public string ChangeCamera
        {
            get { return "ChangeCamera"; }
        }

        public string HideCamera
        {
            get { return "Hide"; }
        }

        public string NoArchive
        {
            get { return "No archive"; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace LANROLIA.MobileClient.ConfigurationManager
{
    /// <summary>
    /// The account data of the app's user. Changes are kept in memory until Persist() stores them
    /// with the other settings.
    /// </summary>
    public class UserInformation : INotifyPropertyChanged
    {
        private string m_eMail;
        private string m_nickname;
        private string m_twoCharISOCodeHomeCountry;
        private string m_phoneNumber;
        private string m_password;
        private string m_loggedInUserID;
        private bool m_isValid;

        /// <summary>
        /// The configuration that stores this user info; null for a copy read by a background receiver.
        /// </summary>
        [JsonIgnore]
        internal ConfigurationManager Owner { get; set; }

        public string EMail
        {
            get { return m_eMail; }
            set { SetField(ref m_eMail, value); }
        }

        public string Nickname
        {
            get { return m_nickname; }
            set { SetField(ref m_nickname, value); }
        }

        public string TwoCharISOCodeHomeCountry
        {
            get { return m_twoCharISOCodeHomeCountry; }
            set { SetField(ref m_twoCharISOCodeHomeCountry, value); }
        }

        public string PhoneNumber
        {
            get { return m_phoneNumber; }
            set { SetField(ref m_phoneNumber, value); }
        }

        public string Password
        {
            get { return m_password; }
            set { SetField(ref m_password, value); }
        }

        /// <summary>
        /// The access token of the current login.
        /// </summary>
        public string LoggedInUserID
        {
            get { return m_loggedInUserID; }
            set { SetField(ref m_loggedInUserID, value); }
        }

        /// <summary>
        /// True once the data has been confirmed by the server (login or account edit).
        /// </summary>
        public bool IsValid
        {
            get { return m_isValid; }
            set { SetField(ref m_isValid, value); }
        }

        public void Persist()
        {
            Owner?.PersistUserInfo(this);
        }

        private static List<Tuple<string, string>> s_availableCountries;

        /// <summary>
        /// (Display name, ISO 3166 two-letter code) of every country the platform knows, sorted by name.
        /// </summary>
        public static List<Tuple<string, string>> AvailableCountries
        {
            get
            {
                if (s_availableCountries == null)
                {
                    s_availableCountries = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                        .Select(c =>
                        {
                            try
                            {
                                return new RegionInfo(c.Name);
                            }
                            catch (ArgumentException)
                            {
                                return null;
                            }
                        })
                        .Where(r => r != null && r.TwoLetterISORegionName.Length == 2 && !char.IsDigit(r.TwoLetterISORegionName[0]))
                        .GroupBy(r => r.TwoLetterISORegionName)
                        .Select(g => Tuple.Create(g.First().DisplayName, g.Key))
                        .OrderBy(t => t.Item1, StringComparer.CurrentCulture)
                        .ToList();
                }
                return s_availableCountries;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Settings of the test mode: the number called instead of the rescue service. Stored as soon
    /// as it changes.
    /// </summary>
    public class TestSettings : INotifyPropertyChanged
    {
        private string m_phoneNumber;

        public string PhoneNumber
        {
            get { return m_phoneNumber; }
            set
            {
                if (m_phoneNumber == value)
                {
                    return;
                }
                m_phoneNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PhoneNumber)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Holds the parts of an address as settable properties that raise PropertyChanged through SetField
 * only when a value really changes. FullAddress has no field: it is built anew from the current
 * parts on every read, and SetField announces it after each change to any part, so bindings to it
 * stay current.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LANROLIA.MobileClient.LocationManagement
{
    /// <summary>
    /// A postal address as a geocoder returns it. Every change also announces FullAddress, so a
    /// page bound to it shows an address that arrives later.
    /// </summary>
    public class LocationAddress : INotifyPropertyChanged
    {
        private string m_countryName;
        private string m_postalcode;
        private string m_sublocality;
        private string m_street;
        private string m_street2;
        private string m_city;
        private string m_adminArea;
        private string m_subAdminArea;
        /// <summary>
        /// Gates FullAddress: while false, the text is empty whatever parts are set.
        /// </summary>
        private bool m_isValid;

        public string CountryName
        {
            get { return m_countryName; }
            set { SetField(ref m_countryName, value); }
        }

        public string Postalcode
        {
            get { return m_postalcode; }
            set { SetField(ref m_postalcode, value); }
        }

        public string Sublocality
        {
            get { return m_sublocality; }
            set { SetField(ref m_sublocality, value); }
        }

        /// <summary>
        /// Street name (thoroughfare).
        /// </summary>
        public string Street
        {
            get { return m_street; }
            set { SetField(ref m_street, value); }
        }

        /// <summary>
        /// House number (sub-thoroughfare).
        /// </summary>
        public string Street2
        {
            get { return m_street2; }
            set { SetField(ref m_street2, value); }
        }

        public string City
        {
            get { return m_city; }
            set { SetField(ref m_city, value); }
        }

        /// <summary>
        /// AdminArea and SubAdminArea are stored and announced but are not part of FullAddress.
        /// </summary>
        public string AdminArea
        {
            get { return m_adminArea; }
            set { SetField(ref m_adminArea, value); }
        }

        public string SubAdminArea
        {
            get { return m_subAdminArea; }
            set { SetField(ref m_subAdminArea, value); }
        }

        public bool IsValid
        {
            get { return m_isValid; }
            set { SetField(ref m_isValid, value); }
        }

        /// <summary>
        /// "Street No, Zip City (Sublocality), Country", leaving out the parts that are empty;
        /// empty while the address is not valid.
        /// </summary>
        public string FullAddress
        {
            get
            {
                if (!IsValid)
                {
                    return string.Empty;
                }
                // Example: Street "Main St", Street2 "5", Postalcode "12345", City "Town",
                // Sublocality "North", CountryName "Land" gives "Main St 5, 12345 Town (North),
                // Land".
                var street = Join(" ", Street, Street2);
                var city = Join(" ", Postalcode, City);
                // A Sublocality equal to City is left out so the text never reads "Town (Town)".
                if (!string.IsNullOrEmpty(Sublocality) && Sublocality != City)
                {
                    city = Join(" ", city, "(" + Sublocality + ")");
                }
                return Join(", ", street, city, CountryName);
            }
        }

        private static string Join(string separator, params string[] parts)
        {
            // Null and whitespace-only parts are dropped before joining, so no separator is
            // doubled: Street null and Street2 "5" gives just "5".
            return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the default comparer, so strings compare by value and setting the same
            // text again raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Also raised when IsValid changes, so a binding to FullAddress sees the text appear
            // or clear.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullAddress)));
        }
    }
}

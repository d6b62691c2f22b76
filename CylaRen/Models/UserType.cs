/*
 * Defines the user types a person can choose from, and a view model that builds their fixed list.
 * Each entry pairs a stable English ID with a display name read from the localized AppResources
 * strings.
 */
using CylaRen.Localize;
using System.Collections.ObjectModel;

namespace CylaRen.Models
{
    public class UserType
    {
        /// <summary>
        /// Fixed English text that stays the same in every language.
        /// </summary>
        public string ID { get; set; }

        public string Name { get; set; }
    }

    public class UserTypeViewModel
    {
        public ObservableCollection<UserType> UserTypeCollection { get; set; }

        public UserTypeViewModel()
        {
            // Seven entries in a set order; ObservableCollection notifies bound views when items
            // are later added or removed.
            UserTypeCollection = new ObservableCollection<UserType>()
            {
                new UserType() { ID = "Home User", Name = AppResources.UserTypeHomeUser },
                new UserType() { ID = "Club Member", Name = AppResources.UserTypeClubMember },
                new UserType() { ID = "Coach", Name = AppResources.UserTypeCoach },
                new UserType() { ID = "Trainer", Name = AppResources.UserTypeTrainer },
                new UserType() { ID = "Practitioner", Name = AppResources.UserTypePractitioner },
                new UserType() { ID = "Business", Name = AppResources.UserTypeBusiness },
                new UserType() { ID = "Not Specified", Name = AppResources.UserTypeNotSpecified },
             };
        }
    }
}

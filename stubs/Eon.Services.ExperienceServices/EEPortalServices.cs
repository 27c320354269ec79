// Stand-in for EEPortalServices, the experience portal's sign-in and creator service client,
// which can't be had. It calls no server and answers in this process: a user name signs in
// with the password it first signed in with, the category tree is the portal's data in
// categories.xml beside this assembly, and contents are those kept by the
// EEPortalUploadServices stand-in. It tells nothing of a licence or a paid account. Holds only
// the members NordeRia's MainWindowViewModel calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Eon.Services.ExperienceServices.CreatorServices;

namespace Eon.Services.ExperienceServices
{
    public static class EEPortalServices
    {
        private static readonly List<string> userNames = new List<string>();
        private static readonly Dictionary<string, string> passwords = new Dictionary<string, string>();

        /// <summary>
        /// Signs the user in; the user's ID is the order of its first sign-in, from 1. Throws
        /// when the user name or the password is empty or the password is not the one of the
        /// first sign-in. The login information is not looked at.
        /// </summary>
        public static UserData ValidateUser(string username, string password, EonUserLoginInformation loginInformation)
        {
            if (string.IsNullOrEmpty(username))
                throw new ArgumentException("No user name", "username");
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("No password", "password");

            lock (userNames)
            {
                if (!userNames.Contains(username))
                {
                    userNames.Add(username);
                    passwords.Add(username, password);
                }
                else if (passwords[username] != password)
                    throw new UnauthorizedAccessException("Wrong password for " + username);

                return new UserData() { UserID = userNames.IndexOf(username) + 1 };
            }
        }

        /// <summary>
        /// The portal's whole category tree, top categories (ParentID 0) and their children, read
        /// from categories.xml beside this assembly (an ArrayOfEonCategory, as XmlSerializer
        /// writes an EonCategoryCollection). Throws when that file is missing or unreadable, as a
        /// failed call to the portal would.
        /// </summary>
        public static EonCategoryCollection GetCategoryList()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(EEPortalServices).Assembly.Location), "categories.xml");

            using (FileStream file = File.OpenRead(path))
                return (EonCategoryCollection)new XmlSerializer(typeof(EonCategoryCollection)).Deserialize(file);
        }

        /// <summary>
        /// The uploaded content with this ID and format, or null.
        /// </summary>
        public static EonContent GetContent(int contentId, FileFormat format)
        {
            UploadService.EonContent uploaded = EEPortalUploadServices.FindContent(contentId);

            if (uploaded == null || uploaded.EonFormat != format)
                return null;

            return new EonContent() { ColiseumType = (ColiseumType)Enum.Parse(typeof(ColiseumType), uploaded.ContentType.ToString()) };
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace MCLocalization
{
    /// <summary>
    /// Utility class to handle language selection issues like updating/storing current language and available languages.
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// The name of the file where the local setting for current language chosen by the user is stored.
        /// </summary>
        private const String LANGUAGE_FILE_NAME = "CurrentLanguage_TEST_1.txt";
        /// <summary>
        /// The default language used if the setting file has not been created already.
        /// </summary>
        private const String DEFAULT_LANGUAGE = "en";
        /// <summary>
        /// English language name as it is written in local config file.
        /// </summary>
        private const String ENGLISH_LANGUAGE_NON_FRIENDLY_NAME = "en";
        /// <summary>
        /// English language name as it is displayed to the user in GUI.
        /// </summary>
        private const String ENGLISH_LANGUAGE_FRIENDLY_NAME = "English";
        /// <summary>
        /// French language name as it is written in local config file.
        /// </summary>
        private const String FRENCH_LANGUAGE_NON_FRIENDLY_NAME = "fr";
        /// <summary>
        /// French language name as it is displayed to the user in GUI.
        /// </summary>
        private const String FRENCH_LANGUAGE_FRIENDLY_NAME = "Français";
        /// <summary>
        /// German language name as it is written in local config file.
        /// </summary>
        private const String GERMAN_LANGUAGE_NON_FRIENDLY_NAME = "de";
        /// <summary>
        /// German language name as it is displayed to the user in GUI.
        /// </summary>
        private const String GERMAN_LANGUAGE_FRIENDLY_NAME = "Deutsch";
        /// <summary>
        /// Spanish language name as it is written in local config file.
        /// </summary>
        private const String SPANISH_LANGUAGE_NON_FRIENDLY_NAME = "es";
        /// <summary>
        /// Spanish language name as it is displayed to the user in GUI.
        /// </summary>
        private const String SPANISH_LANGUAGE_FRIENDLY_NAME = "Español";

        /// <summary>
        /// String that holds current language.
        /// </summary>
        private static String currentLanguage = null;

        /// <summary>
        /// Gets current language of the program.
        /// </summary>
        /// <returns>
        /// String representing current language.
        /// </returns>
        public static String GetCurrentLanguage()
        {
            if (currentLanguage == null)
            {
                StreamReader reader = null;

                try
                {
                    IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForAssembly();
                    reader = new StreamReader(new IsolatedStorageFileStream(LANGUAGE_FILE_NAME, FileMode.Open, userStore));
                    if (reader != null)
                    {
                        currentLanguage = reader.ReadLine();
                    }
                    else
                    {
                        currentLanguage = DEFAULT_LANGUAGE;
                    }
                }
                catch(Exception)
                {
                    //In case there is not any language setting file defined
                    currentLanguage = DEFAULT_LANGUAGE;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            return currentLanguage;
        }

        /// <summary>
        /// String that holds new language.
        /// </summary>
        private static String newLanguage = null;

        /// <summary>
        /// Sets the new language which will become effective after user restarts the program.
        /// </summary>
        /// <param name="newLanguageName">
        /// Name of the language as it is used to tag resources.
        /// </param>
        public static void SetNewLanguage(String newLanguageName)
        {
            newLanguage = newLanguageName;
            try
            {
                IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForAssembly();
                StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(LANGUAGE_FILE_NAME, FileMode.Create, userStore));
                writer.WriteLine(newLanguage);
                writer.Flush();
                writer.Close();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Gets the new language which will become effective after user restarts the program.
        /// </summary>
        /// <returns>
        /// Name of the language as it is used to tag resources.
        /// </returns>
        public static String GetNewLanguage()
        {
            String newDefinedLanguage = "";
            if(newLanguage == null)
            {
                newDefinedLanguage = currentLanguage;
            }
            else
            {
                newDefinedLanguage = newLanguage;
            }
            return newDefinedLanguage;
        }

        /// <summary>
        /// Indicates if there is a change detected in current language and if the program should be restarted in order to load the new language.
        /// </summary>
        /// <returns>
        /// True if there is a change in current language value and new value is known and false otherwise.
        /// </returns>
        public static Boolean MustRestartApplication()
        {
            return (newLanguage != null && currentLanguage != null) ? (!newLanguage.Equals(currentLanguage)) : false;
        }

        /// <summary>
        /// Converts a given list of non-friendly language names to a list of friendly language names.
        /// </summary>
        /// <param name="nonFriendlyNameList">
        /// List of non-friendly language names used to tag resources.
        /// </param>
        /// <returns>
        /// List of language names that will be displayed to the user in GUI.
        /// </returns>
        public static List<String> GetFriendlyLanguageNameList(List<String> nonFriendlyNameList)
        {
            List<String> friendlyNameList = new List<String>();

            foreach (String nonFrieldlyName in nonFriendlyNameList)
            {
                if (nonFrieldlyName.Equals(ENGLISH_LANGUAGE_NON_FRIENDLY_NAME))
                {
                    friendlyNameList.Add(ENGLISH_LANGUAGE_FRIENDLY_NAME);
                }
                else if (nonFrieldlyName.Equals(FRENCH_LANGUAGE_NON_FRIENDLY_NAME))
                {
                    friendlyNameList.Add(FRENCH_LANGUAGE_FRIENDLY_NAME);
                }
                else if (nonFrieldlyName.Equals(GERMAN_LANGUAGE_NON_FRIENDLY_NAME))
                {
                    friendlyNameList.Add(GERMAN_LANGUAGE_FRIENDLY_NAME);
                }
                else if (nonFrieldlyName.Equals(SPANISH_LANGUAGE_NON_FRIENDLY_NAME))
                {
                    friendlyNameList.Add(SPANISH_LANGUAGE_FRIENDLY_NAME);
                }
            }
            return friendlyNameList;
        }

        /// <summary>
        /// Converts a single friendly language name to non-friendly language name.
        /// </summary>
        /// <param name="friendlyName">
        /// Friendly language name used in GUI.
        /// </param>
        /// <returns>
        /// The same language name as it is used to tag resources.
        /// </returns>
        public static String GetNonFriendlyLanguageName(String friendlyName)
        {
            String nonFriendlyName = DEFAULT_LANGUAGE;
            if (friendlyName.Equals(ENGLISH_LANGUAGE_FRIENDLY_NAME))
            {
                nonFriendlyName = ENGLISH_LANGUAGE_NON_FRIENDLY_NAME;
            }
            else if (friendlyName.Equals(FRENCH_LANGUAGE_FRIENDLY_NAME))
            {
                nonFriendlyName = FRENCH_LANGUAGE_NON_FRIENDLY_NAME;
            }
            else if (friendlyName.Equals(GERMAN_LANGUAGE_FRIENDLY_NAME))
            {
                nonFriendlyName = GERMAN_LANGUAGE_NON_FRIENDLY_NAME;
            }
            else if (friendlyName.Equals(SPANISH_LANGUAGE_FRIENDLY_NAME))
            {
                nonFriendlyName = SPANISH_LANGUAGE_NON_FRIENDLY_NAME;
            }
            return nonFriendlyName;
        }

        /// <summary>
        /// Converts a single non-friendly language name to friendly language name.
        /// </summary>
        /// <param name="nonFriendlyName">
        /// Name of the language as it is used to tag resources.
        /// </param>
        /// <returns>
        /// Language name to be displayed to the user in GUI.
        /// </returns>
        public static String GetFriendlyLanguageName(String nonFriendlyName)
        {
            String friendlyName = DEFAULT_LANGUAGE; 
            if (nonFriendlyName.Equals(ENGLISH_LANGUAGE_NON_FRIENDLY_NAME))
            {
                friendlyName = ENGLISH_LANGUAGE_FRIENDLY_NAME;
            }
            else if (nonFriendlyName.Equals(FRENCH_LANGUAGE_NON_FRIENDLY_NAME))
            {
                friendlyName = FRENCH_LANGUAGE_FRIENDLY_NAME;
            }
            else if (nonFriendlyName.Equals(GERMAN_LANGUAGE_NON_FRIENDLY_NAME))
            {
                friendlyName = GERMAN_LANGUAGE_FRIENDLY_NAME;
            }
            else if (nonFriendlyName.Equals(SPANISH_LANGUAGE_NON_FRIENDLY_NAME))
            {
                friendlyName = SPANISH_LANGUAGE_FRIENDLY_NAME;
            }
            return friendlyName;
        }

    }
}

/*
 * Static helper routines with no shared state apart from one folder-name constant. The string
 * checks turn on the placeholder "NA", which NotEmptyNotNA, EmptyOrNA, NAToEmpty and NAToDashes
 * treat as no value and which several validators and date converters use as their first test. Date
 * and time strings come from the local clock, mostly in the current culture, and date strings are
 * reshaped by splitting on separators. File helpers check a path with IsValidFileName before
 * touching disk, then retry with sleeps and swallow I/O exceptions, returning a flag or nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Globalization;

using System.Net.Http;
using Newtonsoft.Json;
using CylaRen.Models;

namespace CylaRen.Helpers
{
    public static class Util
    {
        /// <summary>
        /// GetUserDocumentPath, GetPublicDocumentsPath and GetCommonApplicationDataPath append this
        /// as the folder name under their special folders.
        /// </summary>
        private const string m_appName = "Quarano App";

        public static string FullName(string firstName, string lastName)
        {
            // Null parts become empty text, so a missing last name leaves a trailing space.
            return $"{firstName} {lastName}";
        }

        public static bool NotEmptyNotNA(this string inStr)
        {
            // True only for text that has a non-space character and is not "NA" in any case; null,
            // empty, blank, "na" and "NA" all give false. The comparison uses the current culture.
            if (string.IsNullOrEmpty(inStr) == false &&
                string.IsNullOrWhiteSpace(inStr) == false &&
                string.Compare(inStr, "NA", StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                return true;
            }
            return false;
        }

        public static bool EmptyOrNA(this string inStr)
        {
            // Not the exact opposite of NotEmptyNotNA: blank text such as "  " gives false here
            // and false there, since only null, empty and "NA" in any case count.
            if (string.IsNullOrEmpty(inStr) == true ||
                string.Compare(inStr, "NA", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsDigitString(string inString)
        {
            bool bIsDigitString = false;
            // Null, blank and "NA" give false. char.IsDigit accepts any Unicode decimal digit, not
            // only 0-9, while a sign or decimal point fails, so "-1" and "1.5" are rejected.
            if (NotEmptyNotNA(inString))
            {
                bIsDigitString = true;
                foreach (char ch in inString)
                {
                    if (char.IsDigit(ch) == false)
                    {
                        bIsDigitString = false;
                        break;
                    }
                }
            }
            return bIsDigitString;
        }

        public static string NAToEmpty(this string inString)
        {
            string outString = inString;
            // Null and empty come back unchanged; other input is returned trimmed. The "NA" test
            // runs on the untrimmed text, so only an exact "NA" in any case becomes empty.
            if (string.IsNullOrEmpty(inString) == false)
            {
                outString = inString.Trim();
                if (string.Compare(inString, "NA", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    outString = string.Empty;
                }
            }
            return outString;
        }

        public static string NAToDashes(string inString)
        {
            string outString = inString;
            // Same rules as NAToEmpty, with "---" as the replacement.
            if (string.IsNullOrEmpty(inString) == false)
            {
                outString = inString.Trim();
                if (string.Compare(inString, "NA", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    outString = "---";
                }
            }
            return outString;
        }

        public static string EmptyToNA(string inString)
        {
            string outstring = inString;
            // Only null or empty become "NA"; blank text such as " " passes through.
            if (string.IsNullOrEmpty(inString))
            {
                outstring = "NA";
            }
            return outstring;
        }

        public static bool IsSameStringIgnoreCase(this string str1, string str2)
        {
            // Two nulls or two empty strings count as not the same, because both sides must be
            // non-empty.
            if (string.IsNullOrEmpty(str1) == false &&
                string.IsNullOrEmpty(str2) == false &&
                string.Compare(str1, str2, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsSameStringCaseSensitive(string str1, string str2)
        {
            // Same non-empty rule; string.Compare without options is culture-aware and
            // case-sensitive, so "a" and "A" differ.
            if (string.IsNullOrEmpty(str1) == false &&
                string.IsNullOrEmpty(str2) == false &&
                string.Compare(str1, str2) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsValidEmailAddressSyntax(string email)
        {
            bool bIsEmailValid = false;
            if (Util.NotEmptyNotNA(email))
            {
                Regex rx = new Regex("^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$");
                if (rx.IsMatch(email))
                {
                    bIsEmailValid = true;
                }
            }
            return bIsEmailValid;
        }

        public static bool IsValidPassword(string inString)
        {
            bool bIsValidPassword = false;
            if (Util.NotEmptyNotNA(inString))
            {
                // Needs at least 8 characters with at least one upper-case and one lower-case
                // letter; digits and symbols are not required, so "abcdefgH" passes and "abcdefgh"
                // fails.
                if (inString.Length >= 8)
                {
                    bool hasUpperChar = false;
                    foreach (char ch in inString)
                    {
                        if (char.IsUpper(ch))
                        {
                            hasUpperChar = true;
                            break;
                        }
                    }

                    bool hasLowerChar = false;
                    foreach (char ch in inString)
                    {
                        if (char.IsLower(ch))
                        {
                            hasLowerChar = true;
                            break;
                        }
                    }

                    if (hasUpperChar && hasLowerChar)
                    {
                        bIsValidPassword = true;
                    }
                }
            }
            return bIsValidPassword;
        }

        public static int MapBooleanToInt(bool bVal)
        {
            int iVal = 0;
            if (bVal == true)
            {
                iVal = 1;
            }
            return iVal;
        }

        public static bool MapIntToBoolean(int iVal)
        {
            bool bVal = false;
            // Any value of 1 or more maps to true; zero and negatives map to false.
            if (iVal >= 1)
            {
                bVal = true;
            }
            return bVal;
        }

        public static string MapBooleanToYesNo(bool bVal)
        {
            string sVal = "No";
            if (bVal == true)
            {
                sVal = "Yes";
            }
            return sVal;
        }

        public static bool MapYesNoToBoolean(string sVal)
        {
            bool bVal = false;
            // Throws NullReferenceException on null. After trimming, the match is exact and
            // case-sensitive, so "yes" or "YES" give false.
            sVal = sVal.Trim();
            if (sVal == "Yes")
            {
                bVal = true;
            }
            return bVal;
        }

        // ------------------------------------ Helpers -----------------

        public static int MapStringToInt(string str)
        {
            // int.Parse in the current culture throws FormatException on non-numeric text,
            // OverflowException beyond the int range and ArgumentNullException on null.
            return int.Parse(str);
        }

        public static string TodayDate
        {
            get
            {
                // Short date and time formats follow the current culture, so these strings differ
                // between devices; ToDateOnly can strip the time at the first space.
                return DateTime.Now.ToShortDateString();
            }
        }

        public static string TodayTime
        {
            get
            {
                return DateTime.Now.ToShortTimeString();
            }
        }

        public static string TodayDateTime
        {
            get
            {
                return $"{DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}";
            }
        }

        public static string TodayDateTimeUSCentralFromUtc
        {
            get
            {
                DateTime timeUTC = DateTime.UtcNow;
                // US Central time, standard (UTC-6) or daylight (UTC-5) as the date requires,
                // formatted in the invariant culture (month/day/year), as the weekly snapshot's day
                // key reads it.
                timeUTC = TimeZoneInfo.ConvertTimeFromUtc(timeUTC, TimeZoneInfo.FindSystemTimeZoneById("America/Chicago"));
                return timeUTC.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static string TodayDateTimeLong
        {
            get
            {
                return $"{DateTime.Now.ToShortDateString()} {DateTime.Now.ToLongTimeString()}";
            }
        }

        public static string TodayDateTimeLongFull
        {
            get
            {
                return $"{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}";
            }
        }

        public static string TodayDateTimeDetail
        {
            get
            {
                // hh is the 12-hour clock paired with the AM/PM marker tt, and ffff gives four
                // digits of fractional seconds, all with invariant culture names.
                return $"{DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss.ffff tt", CultureInfo.InvariantCulture)}";
            }
        }

        public static string TodayDateMMDDYY
        {
            get
            {
                // Month and day are zero-padded to two digits (month 3 becomes "03"), and
                // Remove(0, 2) drops the century from the four-digit year, giving six digits
                // MMDDYY.
                string month = DateTime.Now.Month.ToString();
                string day = DateTime.Now.Day.ToString();
                string year = DateTime.Now.Year.ToString();

                if (month.Length == 1)
                {
                    month = "0" + month;
                }

                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                year = year.Remove(0, 2);

                return month + day + year;
            }
        }

        public static string TodayDateYYYYMMDD
        {
            get
            {
                string month = DateTime.Now.Month.ToString();
                string day = DateTime.Now.Day.ToString();
                string year = DateTime.Now.Year.ToString();

                if (month.Length == 1)
                {
                    month = "0" + month;
                }

                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                // Joined without separators into eight digits, which sort in date order.
                return year + month + day;
            }
        }

        public static string TodayDateTimeYYYYMMDD
        {
            get
            {
                string month = DateTime.Now.Month.ToString();
                string day = DateTime.Now.Day.ToString();
                string year = DateTime.Now.Year.ToString();

                if (month.Length == 1)
                {
                    month = "0" + month;
                }
                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                // The date part uses slashes and padding, while the time comes from TodayTime in
                // the current culture's short format.
                return $"{year}/{month}/{day} {Util.TodayTime}";
            }
        }

        public static string TodayDateYYYYMMDDHHMMSS
        {
            get
            {
                // One clock snapshot feeds every field, so all parts belong to the same instant;
                // Hour runs 0-23, giving 14 digits on a 24-hour clock.
                DateTime now = DateTime.Now;
                string year = now.Year.ToString();
                string month = now.Month.ToString();
                string day = now.Day.ToString();
                string hour = now.Hour.ToString();
                string min = now.Minute.ToString();
                string sec = now.Second.ToString();

                if (month.Length == 1)
                {
                    month = "0" + month;
                }

                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                if (hour.Length == 1)
                {
                    hour = "0" + hour;
                }

                if (min.Length == 1)
                {
                    min = "0" + min;
                }

                if (sec.Length == 1)
                {
                    sec = "0" + sec;
                }

                return year + month + day + hour + min + sec;
            }
        }

        // Convert "03/08/2018" to "03-08" (If it can)
        public static string DateDashToMMDD(string date)
        {
            string outDate = date;
            if (Util.NotEmptyNotNA(date))
            {
                // Backslashes become slashes first. With fewer than three parts the input comes
                // back unchanged; parts after the second are dropped, and a single-digit month or
                // day gains a leading zero (3 becomes 03).
                date = date.Replace("\\", "/");
                string[] sa = date.Split(new char[] { '/' });
                if (sa.Length >= 3)
                {
                    if (sa[0].Length == 1)
                    {
                        sa[0] = "0" + sa[0];
                    }

                    if (sa[1].Length == 1)
                    {
                        sa[1] = "0" + sa[1];
                    }
                    outDate = $"{sa[0]}-{sa[1]}";
                }
            }
            return outDate;
        }


        // Convert "2018-03-08" to "03-08"
        public static string DateToMMDD(string date)
        {
            string outDate = date;

            // Input without a dash, or with fewer than three dash-separated parts, is returned as
            // is; otherwise the first part is dropped and parts two and three are padded.
            if (Util.NotEmptyNotNA(date) && date.Contains("-"))
            {
                string[] sa = date.Split(new char[] { '-' });
                if (sa.Length >= 3)
                {
                    if (sa[1].Length == 1)
                    {
                        sa[1] = "0" + sa[1];
                    }
                    if (sa[2].Length == 1)
                    {
                        sa[2] = "0" + sa[2];
                    }
                    outDate = $"{sa[1]}-{sa[2]}";
                }
            }
            return outDate;
        }

        // Convert "03/08/2018" to "2018-03-08"
        public static string DateDashToYYYYMMDD(string date)
        {
            string outDate = date;
            if (Util.NotEmptyNotNA(date))
            {
                date = date.Replace("\\", "/");
                string[] sa = date.Split(new char[] { '/' });
                if (sa.Length >= 3)
                {
                    if (sa[0].Length == 1)
                    {
                        sa[0] = "0" + sa[0];
                    }

                    if (sa[1].Length == 1)
                    {
                        sa[1] = "0" + sa[1];
                    }
                    // Reorders M/D/YYYY parts to YYYY-MM-DD; month and day are padded, and the
                    // year part is used exactly as given.
                    outDate = $"{sa[2]}-{sa[0]}-{sa[1]}";
                }
            }
            return outDate;
        }

        public static string DateToMMDDYYYY(string date)
        {
            string outDate = date;
            if (Util.NotEmptyNotNA(date))
            {
                date = date.Replace("\\", "/");
                string[] sa = date.Split(new char[] { '/' });
                if (sa.Length >= 3)
                {
                    // Moves the first part to the end without padding, so parts a/b/c become
                    // b/c/a, turning year/month/day into month/day/year.
                    outDate = $"{sa[1]}/{sa[2]}/{sa[0]}";
                }
            }
            return outDate;
        }

        public static string ToYearYY(string dateMMDDYYYY)
        {
            string outString = dateMMDDYYYY;
            if (string.IsNullOrEmpty(dateMMDDYYYY) == false)
            {
                string[] sa = outString.Split(new char[] { '/' });
                if (sa.Length >= 3)
                {
                    string yearYY = sa[2];
                    // Keeps the year from its third character on, so a four-digit year keeps its
                    // last two digits; a two-digit year becomes empty, and a shorter one throws
                    // ArgumentOutOfRangeException.
                    yearYY = yearYY.Substring(2);
                    outString = $"{sa[0]}/{sa[1]}/{yearYY}";
                }
                sa = null;
            }
            return outString;
        }

        public static string ToDateOnly(string inStr)
        {
            string outStr = inStr;
            if (string.IsNullOrEmpty(inStr) == false)
            {
                // Cuts at the first space, so "date time" becomes "date"; text without a space is
                // returned whole.
                int index = inStr.IndexOf(" ");
                if (index >= 0)
                {
                    outStr = inStr.Substring(0, index);
                }
            }
            return outStr;
        }

        public static DateTime FromMMDDYYYY(string dateMMDDYYYY)
        {
            // Starts at DateTime.MinValue, and TryParse also writes MinValue when parsing fails,
            // so MinValue means no date. Parsing follows the current culture, not a fixed
            // month-day-year order.
            DateTime date = new DateTime().Date;
            if (Util.NotEmptyNotNA(dateMMDDYYYY))
            {
                DateTime.TryParse(dateMMDDYYYY, out date);
            }
            return date;
        }

        public static void LaunchExec(string sFile)
        {
            string dir = Directory.GetCurrentDirectory();
            Process p = new Process();
            // The program starts in the caller's current directory; Close only releases this
            // Process object and neither waits for nor stops the started program.
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = sFile,
                WorkingDirectory = dir
            };
            p.Start();
            p.Close();
        }

        public static bool IsValidFile(string filePath)
        {
            // Adds an existence check to the syntax checks of IsValidFileName; AppDataStore uses
            // this to open only a database file that is already present.
            return IsValidFileName(filePath) && File.Exists(filePath);
        }

        public static bool IsValidFileName(string filePath)
        {
            bool bIsValid = false;
            if (string.IsNullOrEmpty(filePath) == false)
            {
                // Environment variables in %NAME% form are expanded before the root and file-name
                // checks, while the invalid-path-character check runs on the unexpanded text.
                string expanded = Environment.ExpandEnvironmentVariables(filePath);

                bool bIsValidPath = false;
                if (string.IsNullOrEmpty(expanded) == false)
                {
                    bIsValidPath = true;
                    foreach (char ch in Path.GetInvalidPathChars())
                    {
                        if (filePath.Contains(ch.ToString()))
                        {
                            bIsValidPath = false;
                            break;
                        }
                    }

                    if (bIsValidPath)
                    {
                        // A relative path such as "data.txt" has no root and is rejected.
                        bIsValidPath = string.IsNullOrEmpty(Path.GetPathRoot(expanded)) == false;
                    }
                }

                bool bIsValidFileName = false;
                if (bIsValidPath)
                {
                    // The last segment must be non-empty, so a path ending in a separator is
                    // rejected.
                    string fileName = Path.GetFileName(expanded);
                    if (string.IsNullOrEmpty(fileName) == false)
                    {
                        bIsValidFileName = true;
                        foreach (char ch in Path.GetInvalidFileNameChars())
                        {
                            if (fileName.Contains(ch.ToString()))
                            {
                                bIsValidFileName = false;
                                break;
                            }
                        }
                    }
                }

                bIsValid = bIsValidFileName && bIsValidPath;
            }
            return bIsValid;
        }

        public static bool IsValidFileNameIgnorePath(string fileName)
        {
            bool bIsValidFileName = false;
            if (string.IsNullOrEmpty(fileName) == false)
            {
                bIsValidFileName = true;
                // Path separators are themselves invalid file-name characters, so any directory
                // part makes this false.
                foreach (char ch in Path.GetInvalidFileNameChars())
                {
                    if (fileName.Contains(ch.ToString()))
                    {
                        bIsValidFileName = false;
                        break;
                    }
                }
            }
            return bIsValidFileName;
        }

        public static bool IsValidPath(string filePath)
        {
            bool isValid = false;
            if (string.IsNullOrEmpty(filePath) == false)
            {
                // Goes through IsValidFileName, so the path must be rooted and end in a non-empty
                // segment; the final check then needs the unexpanded path to exist as a directory.
                if (IsValidFileName(Environment.ExpandEnvironmentVariables(filePath)))
                {
                    isValid = true;
                    foreach (char ch in Path.GetInvalidPathChars())
                    {
                        if (filePath.Contains(ch.ToString()))
                        {
                            isValid = false;
                            break;
                        }
                    }
                }

                if (isValid)
                {
                    isValid = (Directory.Exists(filePath) == true);
                }
            }
            return isValid;
        }

        public static string GetUserDocumentPath()
        {
            // The folder is created on demand, but CreateDirectory swallows failures, so the
            // returned path may not exist.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), m_appName);

            if (Directory.Exists(path) == false)
            {
                CreateDirectory(path);
            }
            return path;
        }

        public static string GetPublicDocumentsPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), m_appName);

            if (Directory.Exists(path) == false)
            {
                CreateDirectory(path);
            }
            return path;
        }

        public static string GetCommonApplicationDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_appName);

            if (Directory.Exists(path) == false)
            {
                CreateDirectory(path);
            }
            return path;
        }

        public static void CreateDirectory(string folder)
        {
            // Skips blank or "NA" names and folders already present; Directory.CreateDirectory
            // also creates missing parents. Every exception is swallowed and there is no result to
            // check.
            if (Util.NotEmptyNotNA(folder) &&
                Directory.Exists(folder) == false)
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
                catch (Exception)
                {
                }
            }
        }

        public static bool WriteNewFile(string file, string text)
        {
            bool bIsWritten = false;
            int retry = 0;
            if (Util.IsValidFileName(file))
            {
                // Up to 20 attempts, since retry is compared before it is incremented. The finally
                // sleep follows every attempt, including the successful one, so a write takes at
                // least 100 ms and 20 failures about 2 seconds.
                while (!bIsWritten && retry++ < 20)
                {
                    try
                    {
                        // FileMode.Create truncates an existing file, and WriteLine appends a line
                        // break after the text.
                        using (FileStream stream = File.Open(file, FileMode.Create, FileAccess.Write))
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                writer.WriteLine(text);
                                writer.Flush();
                            }
                        }
                        bIsWritten = true;
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            return bIsWritten;
        }

        public static bool WriteFile(string file, string text, FileMode fileMode)
        {
            bool bIsWritten = false;
            int retry = 0;
            if (Util.IsValidFileName(file))
            {
                while (!bIsWritten && retry++ < 20)
                {
                    try
                    {
                        // FileShare.None keeps other opens out while writing; the caller's
                        // fileMode decides whether the file is truncated, appended to or must
                        // already exist.
                        using (FileStream stream = File.Open(file, fileMode, FileAccess.Write, FileShare.None))
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                writer.WriteLine(text);
                                writer.Flush();
                            }
                        }
                        bIsWritten = true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            return bIsWritten;
        }

        public static void WriteToFile(string sFile, string sMsg)
        {
            // Unlike WriteFile, there are no retries and no catches, so I/O errors reach the
            // caller; the file is closed either way.
            using FileStream fs = new FileStream(sFile, FileMode.Create, FileAccess.Write);
            using StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(sMsg);
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        public static void WriteAFile(string sFile, string[] saData)
        {
            using FileStream aFile = new FileStream(sFile, FileMode.Create, FileAccess.ReadWrite);
            using StreamWriter sw = new StreamWriter(aFile);

            // A null or empty array still leaves an empty file, because the file was already
            // created; each element becomes one line.
            if (saData != null && saData.Length > 0)
            {
                for (int i = 0; i < saData.Length; i++)
                {
                    sw.WriteLine(saData[i]);
                }
            }
            sw.Flush();
            sw.Close();
            aFile.Close();
        }

        public static void CopyFile(string source, string target, bool deleteSourceFile)
        {
            try
            {
                // Overwrites the target. The source is deleted only after the copy succeeds, and
                // any failure is swallowed, so the caller gets no result.
                File.Copy(source, target, true);
                if (deleteSourceFile)
                {
                    Util.DeleteFile(source);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
            }
        }

        public static void DeleteFile(string path)
        {
            Util.DeleteFile(path, 20, 100);
        }

        public static void DeleteFile(string path, uint retry, int delayMilliSeconds)
        {
            if (Util.IsValidFile(path))
            {
                // retry is unsigned, so this only catches 0, which becomes 20; a negative delay
                // becomes 100 ms, while 0 means no pause.
                if (retry <= 0)
                {
                    retry = 20;
                }
                if (delayMilliSeconds < 0)
                {
                    delayMilliSeconds = 100;
                }

                // Stops as soon as the file is gone, and a try that leaves it in place waits the
                // delay first. Paths that fail IsValidFile, missing files included, do nothing.
                for (int i = 0; i < retry && File.Exists(path); i++)
                {
                    try
                    {
                        if (File.Exists(path) == false)
                        {
                            break;
                        }
                        // Clearing attributes first lets a read-only file be deleted.
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (File.Exists(path))
                        {
                            Thread.Sleep(delayMilliSeconds);
                        }
                    }
                }
            }
        }

        public static void LogMessage(string msg)
        {
        }
    }
}

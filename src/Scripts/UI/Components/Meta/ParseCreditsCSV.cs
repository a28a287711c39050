/*
 * Turns a backer export CSV into one block of rich-text credit names. ParseBackerCSV keeps lines
 * whose first field is a quoted eight-digit number followed by the credits-name question, and
 * writes them to a second file. getAllNames reads that second file, takes the third
 * comma-separated field, strips its surrounding quotes and wraps it in a size-25 tag. If the
 * parsed file is missing, getAllNames runs the parse once and retries with tries set to 2, so the
 * file is regenerated at most once per call.
 */
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;


public class ParseCreditsCSV
{
    public string[] CreditLines;
    /// <summary>
    /// Reads a csv file from the Supporters backend of indiegogo and keeps only the entries that answer the question for the name in the credits.
    /// The kept lines are written to a parsed csv file.
    /// </summary>
    public void ParseBackerCSV()
    {
        try
        {
            var lines = File.ReadAllLines("C:/Users/dev_user/Downloads/backers.csv");
            // Sized to every input line. Slots left unfilled stay null and are written as empty
            // lines, which getAllNames logs and skips because they split into fewer than three
            // fields.
            CreditLines = new string[lines.Length];
            int j = 0;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (Regex.IsMatch(line, "^\"[0-9]{8}\",\"What name do you want to appear in the credits"))
                {
                    CreditLines[j] = line;
                    j++;
                }
            }
            File.WriteAllLines("C:/Users/dev_user/Downloads/backers_parsed.csv", CreditLines);
        }
        catch (FileNotFoundException e)
        {
            Debug.Log(e);
        }
    }

    public string getAllNames(int tries)
    {
        string allNames = "";
        try
        {
            var lines = File.ReadAllLines("C:/Users/dev_user/Downloads/backers_parsed.csv");
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                var splitLines = line.Split(',');
                if (splitLines.Length < 3)
                {
                    Debug.Log("Line: " + i);
                }
                else if (splitLines[2].Length <= 2)
                {
                    Debug.Log(splitLines[2] + i);
                }
                else
                {
                    // For a line such as "12345678","What name…","Abc", field 2 is "Abc" with its
                    // quotes. Substring(1, Length - 2) leaves Abc. Fields of two characters or
                    // fewer, such as "", are logged instead of added.
                    allNames += "<size=25>" + splitLines[2].Substring(1, splitLines[2].Length - 2) + "</size>\n";
                }
            }
            return allNames;
        }
        catch (FileNotFoundException e)
        {
            // The outer call passes 1 or less; the retry passes 2, so a second miss logs the
            // exception and returns an empty string.
            if (tries <= 1)
            {
                ParseBackerCSV();
                return getAllNames(2);
            }
            UnityEngine.Debug.Log(e);
        }
        return "";
    }
}

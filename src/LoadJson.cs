/*
 * Reads a named file from the app's persistent data folder and returns its whole text, or null
 * instead.
 */
using UnityEngine;
using System.IO;

public static class LoadJson
{
    /// <summary>
    /// 读取persistentDataPath下面json文件并返回json字符串，没有文件或内容为空返回null
    /// </summary>
    public static string LoadJsonFromFile(string jsonFileName)
    {
        string path = Application.persistentDataPath + "/" + jsonFileName;
        if (!File.Exists(path))
            return null;

        string jsonString = File.ReadAllText(path);
        // Only zero length counts as empty: a file holding just whitespace or a newline is still
        // returned.
        if (jsonString.Length > 0)
        {
            return jsonString;
        }
        return null;
    }
}

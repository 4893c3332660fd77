/*
 * Saves and loads trigger key data for a folder, always in two forms: a text file with one file
 * name per line, and a JSON serialization of the whole EmsTriggerData. When reading, the JSON file
 * is used first, then the line file, and otherwise a default is built. Hot keys use the fixed
 * names key.xml and key.json and a slot layout for F1 to F12. Trigger keys take file names from
 * the caller and keep every file in list order.
 */
using EmsCommandCenter.EMS.Operations;
using JalvoZo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EmsCommandLib.EMS;

/// <summary>
/// trigger keys are written as XML or JSON to allow applications
/// that are designed to avoid JSON to operate without that assembly
/// </summary>
public class TriggerDataOperations
{
    /// <summary>
    /// Windows virtual-key codes for F1 and F12; the twelve codes in between are consecutive, so
    /// each one maps to one line of key.xml.
    /// </summary>
    const int F1 = 0x70;
    const int F12 = 0x7b;

    public static async Task SaveHotKeys(EmsTriggerData key, string folder)
    {
        StringBuilder xml = new();
        var prev = F1;
        // Files whose HotKey falls outside F1 to F12 are left out of key.xml but still appear in
        // key.json.
        foreach (EmsKeyFile file in key.Files.Where(x => x.HotKey >= F1 && x.HotKey <= F12).OrderBy(x => x.HotKey))
        {
            // Blank lines are added for skipped keys, so line N stays key F(N). For example, files
            // on F1 and F3 produce the lines: first file, blank, second file. Keys after the last
            // file are not padded, and two files on the same key each get their own line.
            while (prev < file.HotKey)
            {
                xml.AppendLine("");
                prev++;
            }

            xml.AppendLine(file.File);
            prev++;
        }

        await FileOperations.WriteAllText(Path.Combine(folder, "key.xml"), xml.ToString(), false);
        await FileOperations.WriteAllText(Path.Combine(folder, "key.json"), JsonConvert.SerializeObject(key), false);
    }

    //indexes are an internal type of file
    public static async Task SaveTriggerKeys(EmsTriggerData key, string folder, string xmlFile, string jsonFile)
    {
        StringBuilder xml = new();
        foreach (EmsKeyFile file in key.Files)
            xml.AppendLine(file.File);

        await FileOperations.WriteAllText(Path.Combine(folder, xmlFile), xml.ToString(), false);
        await FileOperations.WriteAllText(Path.Combine(folder, jsonFile), JsonConvert.SerializeObject(key), false);
    }

    public static async Task<EmsTriggerData> ReadKey(string folder)
    {
        var jsonFile = Path.Combine(folder, "key.json");
        var xmlFile = Path.Combine(folder, "key.xml");

        if (await FileOperations.FileExists(jsonFile, false))
        {
            string json = await FileOperations.ReadAllText(jsonFile);
            return JsonConvert.DeserializeObject<EmsTriggerData>(json);
        }
        else if (await FileOperations.FileExists(xmlFile, false))
        {
            // Each line becomes one EmsKeyFile, including blank padding lines, so slot positions
            // survive. Only File is set; HotKey is not restored from the line file.
            var files = await FileOperations.ReadAllLines(xmlFile);
            return new EmsTriggerData
            {
                Files = files.Select(x => new EmsKeyFile { File = x }).ToList()
            };
        }
        else
        {
            // When neither file exists, the result is twelve empty entries, one per function key.
            var data = new EmsTriggerData();
            for (int i = 0; i < 12; i++)
                data.Files.Add(new EmsKeyFile());
            return data;
        }
    }

    public static async Task<EmsTriggerData> ReadKey(string folder, string xmlFile, string jsonFile)
    {
        var xmlPath = Path.Combine(folder, xmlFile);
        var jsonPath = Path.Combine(folder, jsonFile);
        var key = new EmsTriggerData();

        //we must load an existing file so no files are lost.
        if (await FileOperations.FileExists(jsonPath, false))
        {
            // If both files exist, the JSON file is used, so the line file matters only when no
            // JSON file was written.
            return JsonConvert.DeserializeObject<EmsTriggerData>(await FileOperations.ReadAllText(jsonPath));
        }
        else if (await FileOperations.FileExists(xmlPath, false))
        {
            var files = await FileOperations.ReadAllLines(xmlPath);
            key.Files = files.Select(x => new EmsKeyFile { File = x }).ToList();
        }
        else
            key.Files = new List<EmsKeyFile>();
        return key;
    }
}

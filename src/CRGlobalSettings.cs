/*
 * Keeps the music and sound switches in static fields and stores them as two key=value lines in a
 * text file under the persistent data path.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Global settings holder.
/// </summary>
public class CRGlobalSettings
{
	public static bool IsMusicEnabled = true;
	public static bool IsSoundEnabled = true;

	public static void SaveSettings()
	{
		string filePath = Application.persistentDataPath + "/appglobalsettings.txt";
		// false overwrites the file; the writer is built outside the try, so a failure to open
		// reaches the caller.
		StreamWriter sw = new StreamWriter(filePath, false);
		try
		{
			sw.WriteLine("MusicEnabled=" + Convert.ToString(IsMusicEnabled));
			sw.WriteLine("SoundEnabled=" + Convert.ToString(IsSoundEnabled));
		}
		catch (IOException e)
		{
			Debug.LogWarning("Global settings file write exception: " + e.Message);
		}
		finally
		{
			if (sw != null) sw.Close();
		}
	}

	public static void LoadSettings()
	{
		string filePath = Application.persistentDataPath + "/appglobalsettings.txt";
		// With no file, the current values are kept.
		if (!File.Exists(filePath))
		{
			return;
		}

		StreamReader sr = new StreamReader(filePath);
		string musicEnabledString, soundEnabledString;
		try
		{
			// Lines are read by position, music first and sound second; the key before '=' is not
			// checked.
			musicEnabledString = sr.ReadLine();
			soundEnabledString = sr.ReadLine();
		}
		catch (IOException e)
		{
			Debug.LogWarning("Global settings file read exception: " + e.Message);
			return;
		}
		finally
		{
			if (sr != null) sr.Close();
		}

		// Convert.ToBoolean accepts True or False in any letter case.
		IsMusicEnabled = Convert.ToBoolean(musicEnabledString.Split('=')[1]);
		IsSoundEnabled = Convert.ToBoolean(soundEnabledString.Split('=')[1]);
	}
	
}

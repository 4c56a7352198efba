using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: loads the game's first scene, "Menu", and runs it at 30 frames a second while it reads
/// one command a line from standard input: click NAME, press PATH, type PATH TEXT, wait SECONDS, quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Debug.OnLog = line => Console.WriteLine("log: " + line);
        Host.Start("Menu");
        PrintState();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            string[] parts = line.Split(' ', 2);
            string argument = parts.Length > 1 ? parts[1] : "";
            bool done;
            switch (parts[0])
            {
                case "click": done = Host.Click(argument); break;
                case "press": done = Host.Press(argument); break;
                case "type":
                    string[] pathAndText = argument.Split(' ', 2);
                    done = Host.Type(pathAndText[0].Replace('+', ' '), pathAndText.Length > 1 ? pathAndText[1] : "");
                    break;
                case "wait": Host.Wait(float.Parse(argument, CultureInfo.InvariantCulture)); done = true; break;
                case "quit": return;
                default: Console.WriteLine("unknown command: " + parts[0]); continue;
            }
            if (!done) Console.WriteLine("nothing answers to \"" + argument + "\" here");
            PrintState();
        }
    }

    static void PrintState()
    {
        MenuManager menu = GameObject.Find("Menu")?.GetComponent<MenuManager>();
        Text money = GameObject.Find("MoneyBG/Money")?.GetComponent<Text>();
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name + " | state: " + (menu != null ? menu._menuName : "-") + " | money: " + (money != null ? money.text : "-"));
    }
}

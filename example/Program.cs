// The start: what Unity's player does for the game. Registers the scenes and prefabs, loads "Menu",
// then runs one frame a line of standard input until its end or Application.Quit.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	static void Main()
	{
		Scenes.Register();
		SceneManager.LoadScene("Menu");
		string line;
		while (!Host.quit && (line = Console.ReadLine()) != null)
			Scenes.Step(line);
	}
}

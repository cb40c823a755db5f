// The start: builds the scene with the chosen weapon (grenade, shotgun or burst), starts the host and
// runs each line of standard input, printing one status line after it.
using System;

var scene = new GameScene(args.Length > 0 ? args[0] : "grenade");
for (string line; (line = Console.ReadLine()) != null;)
{
	if (scene.Run(line))
	{
		Console.WriteLine(scene.Status());
	}
}

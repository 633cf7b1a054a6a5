// The start: does the engine's part. It creates the SceneOpener, runs the player loop in real time
// and reads standard input, one command a line, as the player's touches and keys (see README).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// The save folder is the first command-line argument, or "save" under the working directory, made
// absolute and created before any component can write into it.
Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "save");
Directory.CreateDirectory(Application.persistentDataPath);
new GameObject("SceneOpener").AddComponent<SceneOpener>();

// A background thread fills this queue so the main loop never blocks on Console.ReadLine and keeps
// updating frames between commands.
BlockingCollection<string> lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        lines.Add(line);
    }
    // Marks the end of input; the main loop ends once the queue is drained and no wait is pending.
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

Stopwatch clock = Stopwatch.StartNew();
double last = 0, waitUntil = 0;
// Keeps running after input ends until any pending wait has passed: "wait 2" taken at 5 s as the
// last line keeps frames going until 7 s.
while (!lines.IsCompleted || clock.Elapsed.TotalSeconds < waitUntil)
{
    Thread.Sleep(15);
    double now = clock.Elapsed.TotalSeconds;
    // Each frame gets the real elapsed time since the previous one, about 15 ms or more, not a
    // fixed step.
    PlayerLoop.Update((float)(now - last));
    last = now;
    // At most one command is run per frame, and none while a wait is pending, so commands after a
    // wait see the frames it allowed.
    if (now >= waitUntil && lines.TryTake(out string command))
    {
        try
        {
            Console.WriteLine(Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries), now));
        }
        catch (Exception e)
        {
            // Reflection wraps exceptions thrown by invoked code, so the inner message is the one
            // printed.
            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
    }
}
PlayerLoop.DestroyAll();

string Run(string[] words, double now)
{
    // An empty line gives null here and falls to "unknown command".
    switch (words.FirstOrDefault())
    {
        case "tap":
            {
                (Type type, string name) = Member(words[1]);
                // Picks the first public method with that name that has at least as many
                // parameters as words were given; "tap MainMenuScene.StartPhoenix x" has three
                // words and needs one or more parameters.
                MethodInfo method = type.GetMethods().First(m => m.Name == name && m.GetParameters().Length >= words.Length - 2);
                // Trailing parameters with no word take their declared default, or null.
                object[] values = method.GetParameters().Select((p, i) => i + 2 < words.Length ? Parse(words[i + 2], p.ParameterType)
                    : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                object result = method.Invoke(method.IsStatic ? null : Find(type), values);
                return result == null ? "ok" : result.ToString();
            }
        case "set":
            {
                (Type type, string path) = Member(words[1]);
                // For "A.b.c", b is read from the found A, then c is set on that value, with every
                // word after the path joined by spaces as the new value.
                string[] names = path.Split('.');
                object target = IsStatic(type, names[0]) ? null : Find(type);
                foreach (string name in names.Take(names.Length - 1))
                {
                    target = Access(type, target, name, null);
                    // Later names are looked up on the runtime type of the value just read.
                    type = target.GetType();
                }
                Access(type, target, names.Last(), string.Join(" ", words.Skip(2)));
                return "ok";
            }
        case "key":
            // "key Return down" holds the key; any third word other than "down" releases it.
            Input.SetKey(Enum.Parse<KeyCode>(words[1]), words[2] == "down");
            return "ok";
        case "focus":
            PlayerLoop.SendMessageToAll("OnApplicationFocus", bool.Parse(words[1]));
            return "ok";
        case "wait":
            // Pauses commands for the given seconds while the player loop keeps running.
            waitUntil = now + double.Parse(words[1]);
            return "ok";
        case "show":
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
            {
                string text = (c as Text)?.text ?? (c as InputField)?.text;
                if (text != null)
                {
                    string path = c.name;
                    // Builds the slash-separated path from the root object down to the component's
                    // own object.
                    for (Transform t = c.transform.parent; t != null; t = t.parent)
                    {
                        path = t.name + "/" + path;
                    }
                    Console.WriteLine(path + ": " + text.Replace("\n", " "));
                }
            }
            return "scene: " + Application.loadedLevelName;
        case "shot":
            {
                Texture2D texture = (Texture2D)UnityEngine.Object.FindObjectOfType<PhoenixManager>().mainTexture.texture;
                using (FileStream file = File.Create(words[1]))
                {
                    // Writes a binary PPM header with the texture size and 255 as maximum value,
                    // then the texture's raw bytes as they are.
                    byte[] header = System.Text.Encoding.ASCII.GetBytes("P6\n" + texture.width + " " + texture.height + "\n255\n");
                    file.Write(header);
                    file.Write(texture.GetRawTextureData());
                }
                return "ok";
            }
        default:
            return "unknown command";
    }
}

(Type, string) Member(string word)
{
    int dot = word.IndexOf('.');
    // Splits at the first dot: the part before it names a type in the assembly that holds
    // SceneOpener, the rest is the member path; a word with no dot throws and is printed as an
    // error.
    return (typeof(SceneOpener).Assembly.GetTypes().First(t => t.Name == word.Substring(0, dot)), word.Substring(dot + 1));
}

object Find(Type type)
{
    // Uses the last matching component found, and throws when no active one exists.
    return UnityEngine.Object.FindObjectsOfType<Component>().LastOrDefault(type.IsInstanceOfType)
        ?? throw new Exception("no active " + type.Name);
}

bool IsStatic(Type type, string name)
{
    MemberInfo member = type.GetMember(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).First();
    // A property counts as static when its getter is.
    return member is FieldInfo f ? f.IsStatic : ((PropertyInfo)member).GetMethod.IsStatic;
}

// Reads the member, or sets it when value is given.
object Access(Type type, object target, string name, string value)
{
    MemberInfo member = type.GetMember(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).First();
    if (member is FieldInfo field)
    {
        if (value == null)
        {
            return field.GetValue(target);
        }
        field.SetValue(target, Parse(value, field.FieldType));
    }
    else if (member is PropertyInfo property)
    {
        if (value == null)
        {
            return property.GetValue(target);
        }
        property.SetValue(target, Parse(value, property.PropertyType));
    }
    return null;
}

object Parse(string word, Type type)
{
    // Enums parse by member name; other values use the invariant culture, so "0.5" reads the same
    // on any system locale.
    return type.IsEnum ? Enum.Parse(type, word) : Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture);
}

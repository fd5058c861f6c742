// The start: plays Unity's part and no more. Builds the menu scene, calls Awake, then runs one
// command a line from standard input, each followed by one frame (Update) and the screen.
using System.Globalization;
using System.Reflection;
using UI.Dates;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Build returns only after Awake has run, so the first screen already shows the state Awake set
// up.
var manager = Host.Build();
Console.WriteLine(Host.Screen(manager));
string line;
// ReadLine gives null at the end of input, which ends the program; an empty line is still run as a
// frame.
while ((line = Console.ReadLine()) != null)
{
    try
    {
        Host.Run(manager, line);
    }
    catch (Exception e)
    {
        // Commands are invoked through reflection, which wraps what the method throws in a
        // TargetInvocationException, so the inner exception holds the useful message; a parse
        // error thrown by Run itself has no inner one.
        Console.WriteLine("error: " + (e.InnerException ?? e).Message);
    }
    // Printed after failed lines too, so each input line is followed by exactly one screen.
    Console.WriteLine(Host.Screen(manager));
}

public static class Host
{
    /// <summary>
    /// Only public fields of these types count as parts; fields of other types are neither created
    /// nor shown.
    /// </summary>
    static readonly Type[] _PartTypes = { typeof(GameObject), typeof(Text), typeof(InputField), typeof(Toggle), typeof(Image), typeof(DatePicker) };

    static IEnumerable<FieldInfo> Parts => typeof(GameSparksManager).GetFields().Where(part => _PartTypes.Contains(part.FieldType));

    // The menu scene as Unity loads it: every part a new object, panels hidden but the main one.
    public static GameSparksManager Build()
    {
        SceneManager.LoadScene(0);
        var manager = new GameSparksManager();
        foreach (var field in Parts)
        {
            var part = Activator.CreateInstance(field.FieldType);
            (part as GameObject)?.SetActive(!field.Name.EndsWith("Panel") || field.Name == "_MainPanel");
            field.SetValue(manager, part);
        }
        // Called only after every part field holds an object, so Awake finds all of them filled.
        Call(manager, "Awake");
        return manager;
    }

    public static void Run(GameSparksManager manager, string line)
    {
        // At most three pieces, so the value of a set keeps its spaces: "set _RegisterFirstname
        // Ann Marie" sets "Ann Marie".
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "set":
                // A set with no value writes the empty string; for a Toggle that makes bool.Parse
                // throw, which is printed as an error.
                Set(manager, words[1], words.Length > 2 ? words[2] : string.Empty);
                break;
            case "scene":
                SceneManager.LoadScene(int.Parse(words[1]));
                break;
            case "timescale":
                Time.timeScale = float.Parse(words[1], CultureInfo.InvariantCulture);
                break;
            case "key":
                // The key counts as held for this line's frame only and is released right after
                // Update.
                Input.anyKey = true;
                break;
            default:
                var method = typeof(GameSparksManager).GetMethod(words[0]);
                if (method == null)
                {
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
                }
                // Split again without a limit, so each word is one argument: "SubmitScore 7 95.5"
                // gives 7 and 95.5; words beyond the parameters are ignored.
                var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
                // A missing trailing argument takes the parameter's default; one with no default
                // gives DBNull.Value, which Invoke rejects. Enums parse by member name, the rest
                // with the invariant culture, so 95.5 reads the same in any locale.
                method.Invoke(manager, method.GetParameters().Select((parameter, i) => i >= args.Length ? parameter.DefaultValue
                    : parameter.ParameterType.IsEnum ? Enum.Parse(parameter.ParameterType, args[i])
                    : Convert.ChangeType(args[i], parameter.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                break;
        }
        // Every line, even a blank or unknown one, advances exactly one frame.
        Call(manager, "Update");
        Input.anyKey = false;
    }

    static void Set(GameSparksManager manager, string name, string value)
    {
        // Only public InputField, Toggle and DatePicker fields can be set; a Text, a GameObject or
        // an unknown name falls to the default branch.
        switch (typeof(GameSparksManager).GetField(name)?.GetValue(manager))
        {
            case InputField input:
                input.text = value;
                break;
            case Toggle toggle:
                toggle.isOn = bool.Parse(value);
                break;
            case DatePicker picker:
                // Anything other than this exact form throws FormatException, printed as an error.
                picker.SelectedDate = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                break;
            default:
                Console.WriteLine("unknown field: " + name);
                break;
        }
    }

    // The active objects, each Text and InputField that is not empty, and the lives meter's fill.
    public static string Screen(GameSparksManager manager)
    {
        var active = new List<string>();
        var texts = new List<string>();
        foreach (var field in Parts)
        {
            // Hidden objects, empty texts and inputs, and the Toggle, Image and DatePicker parts
            // are left out.
            switch (field.GetValue(manager))
            {
                case GameObject part when part.activeSelf:
                    active.Add(field.Name);
                    break;
                case Text text when text.text != string.Empty:
                    // Newlines are escaped so each text stays on one line, shown as Logged
                    // In:\nZED.
                    texts.Add(field.Name + ": " + text.text.Replace("\n", "\\n"));
                    break;
                case InputField input when input.text != string.Empty:
                    texts.Add(field.Name + ": " + input.text.Replace("\n", "\\n"));
                    break;
            }
        }
        texts.Insert(0, "active: " + string.Join(" ", active));
        // Up to three decimals with trailing zeros dropped: a fill of 2/3 prints 0.667, a full one
        // prints 1.
        texts.Add("lives: " + manager._LivesImage.fillAmount.ToString("0.###", CultureInfo.InvariantCulture));
        // With WriteLine's own newline this leaves a blank line between screens.
        return string.Join(Environment.NewLine, texts) + Environment.NewLine;
    }

    static void Call(GameSparksManager manager, string name)
    {
        // Awake and Update are non-public instance methods, so they need these flags, unlike the
        // public lookup Run uses for commands.
        typeof(GameSparksManager).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
    }
}

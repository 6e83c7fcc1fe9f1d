using System;
using System.Linq;
using System.Windows;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the stand-in servers once, and a phone on them or on a port where nothing answers.
/// </summary>
static class Phones
{
    public const string Up = "http://127.0.0.1:18087", Down = "http://127.0.0.1:18086";
    public static readonly Server Server;

    static Phones()
    {
        Server = new Server(18087);
    }

    public static Phone Start(string server = Up)
    {
        Environment.SetEnvironmentVariable("PHONE_SERVER", server);
        // A phone starts the app in a new process, where nothing is known yet.
        Doctor.App.isListBtnADS = null;
        return new Phone();
    }

    public static T Get<T>(this Phone phone, string name) where T : FrameworkElement
    {
        return (T)phone.Find(name);
    }

    public static bool Said(this Phone phone, string record)
    {
        return phone.Records.Contains(record);
    }
}

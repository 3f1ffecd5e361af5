// Part of the Android host stand-in's terminal: what a person does with the phone's hardware and the
// system's own screens. "usb plug <vendor>:<product> <serial> [name]" plugs a USB device in (ids in
// hex, e.g. a Kindle: usb plug 1949:0004 G000K91234567890 Kindle), "usb unplug [serial]" takes it
// out, "usb grant" / "usb refuse" answer the app's request for permission to it, "mount <folder>
// [label]" / "unmount <folder>" make a folder a removable storage volume or take it away, "pick
// <folder>" answers the system's folder picker with a folder of a volume and "pick" alone backs out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Hardware.Usb;

namespace AndroidHost
{
	public static class DeviceCommands
	{
		public const string Help = "usb plug <vendor>:<product> <serial> [name], usb unplug [serial], usb grant, usb refuse, mount <folder> [label], unmount <folder>, pick [folder]";

		/// <summary>The devices plugged in from the terminal, by serial number (the app reads it only once permitted).</summary>
		private static readonly Dictionary<string, UsbDevice> Plugged = new Dictionary<string, UsbDevice>();

		private static UsbDevice _asked;
		private static int _lastDeviceNumber;

		/// <summary>The system's prompts that wait for the user: a USB permission request and the folder picker.</summary>
		public static void Announce(AndroidRuntime runtime)
		{
			runtime.UsbPermissionRequested += device =>
			{
				_asked = device;
				Console.WriteLine($"? Allow the app to access {device.ProductName ?? device.DeviceName}? usb grant | usb refuse");
			};
			runtime.PickerOpened += _ => Console.WriteLine("? Folder picker: pick <folder> | pick (back out)");
		}

		/// <summary>Runs the command; false when it is none of these.</summary>
		public static bool Run(AndroidRuntime runtime, string command, string argument)
		{
			var words = (argument ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (command)
			{
				case "usb" when words.Length > 0:
					Usb(runtime, words[0], words.Skip(1).ToArray());
					return true;
				case "mount" when words.Length > 0:
					Console.WriteLine($"mounted {runtime.Mount(words[0], words.Length > 1 ? string.Join(' ', words.Skip(1)) : "USB drive")}");
					return true;
				case "unmount" when words.Length > 0:
					if (!runtime.Unmount(words[0]))
						Console.WriteLine($"? {words[0]} is no mounted volume");
					return true;
				case "pick":
					if (!runtime.IsPickerOpen)
						Console.WriteLine("? no folder picker is open");
					else if (!runtime.AnswerPicker(argument))
						Console.WriteLine($"? {argument} is on no storage volume: mount <folder> first");
					return true;
			}

			return false;
		}

		private static void Usb(AndroidRuntime runtime, string action, string[] words)
		{
			switch (action)
			{
				case "plug" when words.Length >= 2 && words[0].Split(':') is { Length: 2 } ids
				                                   && int.TryParse(ids[0], NumberStyles.HexNumber, null, out var vendor)
				                                   && int.TryParse(ids[1], NumberStyles.HexNumber, null, out var product):
					var name = words.Length > 2 ? string.Join(' ', words.Skip(2)) : null;
					Plugged[words[1]] = runtime.AttachUsbDevice($"/dev/bus/usb/001/{++_lastDeviceNumber:D3}", vendor, product, words[1], name, null);
					return;
				case "unplug":
					var device = Device(words.FirstOrDefault());
					if (device == null)
					{
						Console.WriteLine("? no such USB device is plugged in: usb unplug <serial>");
						return;
					}
					Plugged.Remove(Plugged.First(p => p.Value == device).Key);
					runtime.DetachUsbDevice(device);
					return;
				case "grant" or "refuse":
					if (_asked == null)
					{
						Console.WriteLine("? the app asks for no USB permission");
						return;
					}
					runtime.AnswerUsbPermission(_asked, action == "grant");
					_asked = null;
					return;
			}

			Console.WriteLine($"? usb {action}: {Help}");
		}

		/// <summary>The plugged device with the serial, or the only one when none is named.</summary>
		private static UsbDevice Device(string serial) =>
			serial != null ? Plugged.GetValueOrDefault(serial) : Plugged.Count == 1 ? Plugged.Values.Single() : null;
	}
}

// Drives the device that the argument names, else the first Online one.
using DalteTix;
using DalteTix.Enums;
using System;
using System.IO;
using System.Linq;
using System.Text;

var serial = args.Length > 0 ? args[0] : new TomDevice("any").Devices().First(x => x.State == DeviceState.Online).Serial;
var device = new TomDevice(serial);
Console.WriteLine($"{serial}: {device.Model()} by {device.Brand()}, Android {device.SystemVersion()}, SDK {device.SdkVersion()}, {device.Abi()}");
Console.WriteLine($"CPU usage {device.GetCpuUsage():0.0}%, {device.GetAndroidProcesses().Count()} processes");
await device.PushAsync(new MemoryStream(Encoding.UTF8.GetBytes("Hello from DalteTix")), "/data/local/tmp/hello.txt");
Console.WriteLine("Read back: " + device.CatFile("/data/local/tmp/hello.txt"));
foreach (var package in device.GetPackages()) Console.WriteLine($"{package.Key} {package.Value}");

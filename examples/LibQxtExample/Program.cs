// The library as a caller uses it: open the device, read the inventory, write an output port and
// read it back through the input, set and read the realtime clock, read the batteries, shut down.
using System;
using Bradatec.LibQxt.GPIOComponent;
using Bradatec.LibQxt.LPComponent;

static void Report(string call, uint status)
{
    if (status != 0)
        Console.WriteLine($"{call} failed with status 0x{status:X8}");
}

Report("qxt_device_initEx", GPIO.qxt_device_initEx());

var inventory = new CoreInventory();
Report("QxtCoreGetFullInventory", GPIO.QxtCoreGetFullInventory(inventory));
Console.WriteLine($"Driver:  {inventory.DriverProductName} {inventory.DriverVersion}");
Console.WriteLine($"Library: {inventory.LibraryProductName} {inventory.LibraryVersion}");
Console.WriteLine($"FPGA {inventory.FpgaVersion}, logging processor {inventory.LoggingProcessorVersion}");

Report("qxt_dio_writebyte", GPIO.qxt_dio_writebyte(GPIO.QXT_OUTPUT_PORT0, 0x5A));
Console.WriteLine($"Output port 0 set to 0x5A, input port 0 reads 0x{GPIO.qxt_dio_readbyte(GPIO.QXT_INPUT_PORT0):X2}");

if (!LoggingProcessor.qxt_rtc_setdate(DateTime.UtcNow, ClockType.RealtimeClock))
    Report("qxt_rtc_setdate", GPIO.qxt_get_last_error());
if (LoggingProcessor.qxt_rtc_getdate(out DateTime now, ClockType.RealtimeClock))
    Console.WriteLine($"Realtime clock: {now:yyyy-MM-dd HH:mm:ss} UTC");
else
    Report("qxt_rtc_getdate", GPIO.qxt_get_last_error());

Report("qxt_std_readbatteries", LoggingProcessor.qxt_std_readbatteries(out uint b0, out uint b1, out uint b2,
    LoggingProcessor.QXT_FORCE_BATTERY_READING));
Console.WriteLine($"Batteries: {b0} mV, {b1} mV, {b2} mV");

GPIO.qxt_device_shutdown();

/*
 * Builds the retrying pipelines that flash MCU firmware and send configuration commands to a
 * device reached over a plain serial port. Both pipelines pass one GenericContext by reference
 * from action to action, so the serial device and bootloader that one step creates are what later
 * steps use. Each pipeline opens the port first, closes it last, and hands Cleanup to the pipeline
 * to dispose whatever the context still holds.
 */
using Talrenix;
using Talrenix.CUP;
using Talrenix.Mirario.Programming;
using Talrenix.Pipelines;
using Talrenix.Serial;
using System;
using System.Linq;
using System.Threading;

namespace ASX_Programming_Utility.Models
{
    /// <summary>
    /// Being a struct, copies are independent; the actions take it by ref so that assignments to
    /// Device and Bootloader survive between steps, and Cleanup only clears the copy it is called
    /// on.
    /// </summary>
    public struct GenericContext
	{
		internal string Port { get; set; }
		internal Bootloader Bootloader { get; set; }
		internal GenericDevice Device { get; set; }
		internal bool RebootBeforeConfig { get; set; }
		internal string ResponseOK { get; set; }
		internal bool JumpToApplication { get; set; }
		internal System.Collections.Generic.List<string> PreProgram { get; set; }
		internal CUPFile Upgrade { get; }
		internal string SerialNumber { get; }

		public GenericContext(string port, CUPFile upgrade, string serialNumber)
		{
			Port = port;
			Bootloader = null;
			Device = null;
			Upgrade = upgrade;
			SerialNumber = serialNumber;
			RebootBeforeConfig = false;
			// Replies are compared to this text exactly; PreProgram lines are sent ahead of the
			// upgrade's configuration commands.
			ResponseOK = "OK";
			JumpToApplication = false;
			PreProgram = new System.Collections.Generic.List<string>();
		}

		public void Cleanup()
		{
			Bootloader?.Dispose();
			Bootloader = null;
			Device?.Dispose();
			Device = null;
		}
	}

	/// <summary>
	/// Drives the device's reset and boot-mode inputs through the port's control lines: DTR for
	/// master reset, RTS to select the bootloader, and CTS read back as boot complete.
	/// </summary>
	internal class GenericDevice : DefaultSerial
	{
		public bool MasterReset { get { return DTR; } set { DTR = value; } }
		public bool Bootloader { get { return RTS; } set { RTS = value; } }
		public bool BootComplete { get { return CTS; } }
		public GenericDevice(string portName) : base(portName) { }
		public string SendCommand(string command) { Clear(); WriteLine(command); Flush(); return ReadLine(); }
		/// <summary>
		/// Sets the boot-select line, pulses reset for 10 ms, then holds boot-select 200 ms longer
		/// before releasing it; the call blocks about 210 ms.
		/// </summary>
		public void Reboot(bool bootloader = false) { Bootloader = bootloader; MasterReset = true; Thread.Sleep(10); MasterReset = false; Thread.Sleep(200); Bootloader = false; }
		public bool WaitForBoot(int timeout = 10000) { using (var token = new CancellationTokenSource()) { token.CancelAfter(timeout); return WaitForBoot(token.Token); } }
		/// <summary>
		/// Polls CTS every 100 ms until it rises or the token cancels, then returns CTS as read at
		/// that moment, so a rise just before the deadline still counts as success.
		/// </summary>
		public bool WaitForBoot(CancellationToken token) { while (!BootComplete && (!token.IsCancellationRequested)) { Thread.Sleep(100); } return BootComplete; }
		public async System.Threading.Tasks.Task<bool> WaitForBootAsync(int timeout = 10000)
		{
			bool bootComplete = false;
			await System.Threading.Tasks.Task.Run(() => bootComplete = WaitForBoot(timeout));
			return bootComplete;
		}
		public async System.Threading.Tasks.Task<bool> WaitForBootAsync(CancellationToken token)
		{
			bool bootComplete = false;
			await System.Threading.Tasks.Task.Run(() => bootComplete = WaitForBoot(token));
			return bootComplete;
		}
		/// <summary>
		/// Reboots into the application, not the bootloader, and throws when CTS has not risen in
		/// time.
		/// </summary>
		public void RebootAndWait(int timeout = 10000) { Reboot(); if (!WaitForBoot(timeout)) { throw new Exception("Reboot failure"); } }
		public void RebootAndWait(CancellationToken token) { Reboot(); if (!WaitForBoot(token)) { throw new Exception("Reboot failure"); } }
		public async System.Threading.Tasks.Task RebootAndWaitAsync(int timeout = 10000) { Reboot(); if (!await WaitForBootAsync(timeout)) { throw new Exception("Reboot failure"); } }
		public async System.Threading.Tasks.Task RebootAndWaitAsync(CancellationToken token) { Reboot(); if (!await WaitForBootAsync(token)) { throw new Exception("Reboot failure"); } }
	}

	public static class GenericActions
	{
		public static IPipeAction<GenericContext> ProgramFirmware()
		{
			var connect = new PipeAction<GenericContext>("Connect", canExecute:(ref GenericContext c) => c.Device?.IsOpen ?? false, execute:(ref GenericContext c, PipeProgress p) =>
			{
				// Hands the device's Reboot method to the bootloader as its reset callback.
				c.Bootloader = new Bootloader(c.Device, c.Device.Reboot);
				if (!c.Bootloader.Connect())  //No transparent USB-serial on Asterix so reset here
				{
					throw new Exception("Connect failed");
				}
			}, 2);
			var unprotect = new PipeAction<GenericContext>("Unprotect", execute: (ref GenericContext c, PipeProgress p) =>
			{
				if (!c.Bootloader.ReadUnprotect()) { throw new Exception("Read unprotect failed"); }
				if (!c.Bootloader.WriteUnprotect()) { throw new Exception("Write unprotect failed"); }
			}, 2);
			var erase = new PipeAction<GenericContext>("Erase", execute: (ref GenericContext c, PipeProgress p) =>
			{
				// The timer advances progress on its own while Erase blocks, since the erase call
				// takes no progress sink.
				using (new PipeProgressTimer(p, 0.666, 100)) { if (!c.Bootloader.Erase()) { throw new Exception("Erase failed"); } }
			}, 30);
			var program = new PipeAction<GenericContext>("Program", (ref GenericContext c, PipeProgress p) =>
			{
				// Writes only the MCU section of the upgrade, passing p so the bootloader reports
				// its own progress.
				if (!c.Bootloader.Program(c.Upgrade.MCU.Data, p)) { throw new Exception("Program failed"); }
			}, 60 + 5);
			var disconnect = new PipeAction<GenericContext>("Disconnect", (ref GenericContext c, PipeProgress p) =>
			{
				// Either starts the application straight from the bootloader at a fixed address
				// and gives it a second to run, or resets the board normally; in both cases the
				// bootloader is released before the port closes.
				if (c.JumpToApplication)
				{
					if (!c.Bootloader.Go(0x08000000)) { throw new Exception("Failed to jump to application"); }
					System.Threading.Thread.Sleep(1000);
				}
				else
				{
					c.Device?.Reboot();
				}
				c.Bootloader?.Dispose();
				c.Bootloader = null;
			}, 1);
			var flash = new Pipeline<GenericContext>("Firmware", Cleanup, RetryPolicy.Retry, 2, 1);
			flash.Add(OpenDevice(false));
			flash.Add(connect);
			flash.Add(unprotect);
			flash.Add(erase);
			flash.Add(program);
			flash.Add(disconnect);
			flash.Add(CloseDevice());
			return flash;
		}

		public static IPipeAction<GenericContext> ProgramConfiguration()
		{
			var reboot = new PipeAction<GenericContext>("Reboot", canExecute: (ref GenericContext c) => c.Device?.IsOpen ?? false, execute: (ref GenericContext c, PipeProgress p) =>
			{
				if (c.RebootBeforeConfig)
				{
					c.Device.RebootAndWait();   //Switch from bootloader to application
				}
				else
				{
					if (!c.Device.WaitForBoot()) { throw new Exception("Boot failure"); }  //Wait for a normal app boot to complete
				}
			}, onError:(ref GenericContext c, Exception e)=> c.RebootBeforeConfig = true, RetryPolicy.None, 0, 0);
			var program = new PipeAction<GenericContext>("Program", canExecute: (ref GenericContext c) => c.Device?.IsOpen ?? false, execute: (ref GenericContext c, PipeProgress p) =>
			{
				c.Device.Timeout = 5000;  //Need some long options
				// PreProgram lines come first, then each configuration command's raw text, in the
				// order Commands yields them.
				var lines = c.PreProgram.Concat(c.Upgrade.Configuration.Commands.Select((x) => x.Raw)).ToList();
				var count = lines.Count;
				var index = 0;
				foreach (var line in lines)
				{
					SendCommand(c.Device, line, c.ResponseOK, default);
					// Progress is reported before the increment, so with 4 lines the reports are
					// 0, 25, 50 and 75; with no lines nothing is sent and no division happens.
					p.Report((index * 100.0) / count);
					++index;
				}
			}, RetryPolicy.None, 1, 1);
			var pipeline = new Pipeline<GenericContext>("Configuration", Cleanup, RetryPolicy.Retry, 2, 1);
			//Need to follow bootloader with a Open and Close
			pipeline.Add(OpenDevice(true));
			pipeline.Add(reboot);
			pipeline.Add(program);
			pipeline.Add(CloseDevice());
			return pipeline;
		}

		private static IPipeAction<GenericContext> OpenDevice(bool buffered = true)
		{
			return new PipeAction<GenericContext>("Open Device", (ref GenericContext c, PipeProgress p) =>
			{
				// Disposes any device left from an earlier attempt so the port is free before it
				// is reopened on retry.
				c.Device?.Dispose();
				c.Device = new GenericDevice(c.Port);
				c.Device.Open();
			}, RetryPolicy.Retry, 2);
		}

		private static IPipeAction<GenericContext> CloseDevice()
		{
			return new PipeAction<GenericContext>("Close Device", (ref GenericContext c, PipeProgress p) =>
			{
				c.Device?.Dispose();
				c.Device = null;
			});
		}

		/// <summary>
		/// Matches the pipeline's cleanup signature; the exception is ignored.
		/// </summary>
		private static void Cleanup(ref GenericContext c, Exception ex)
		{
			c.Cleanup();
		}

		/// <summary>
		/// Sends one command and retries once after 250 ms if the send throws; a second failure
		/// rethrows. Any reply other than the exact ok text throws with the command and the reply
		/// joined by " =&gt; ".
		/// </summary>
		private static void SendCommand(GenericDevice device, string command, string ok, CancellationToken token)
		{
			string result = string.Empty;
			bool retried = false;
			while (true)
			{
				try
				{
					token.ThrowIfCancellationRequested();
					// SendCommand clears the input, writes the command once and returns the next
					// line read.
					result = device.SendCommand(command);  //Time consuming
					break;   //Success, break out of loop
				}
				catch   //Retry once before giving up
				{
					if (!retried)
					{
						retried = true;
						System.Threading.Thread.Sleep(250);
					}
					else
					{
						throw;
					}
				}
			}
			if (result != ok)
			{
				throw new Exception(command + " => " + result);
			}
		}
	}
}

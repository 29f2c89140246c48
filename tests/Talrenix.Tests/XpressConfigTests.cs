/*
 * Tests how XpressConfig turns the shipped StandardXpressMacro.xml template into commands, and how
 * CommandFactory puts method settings into their texts. Those method settings come from a
 * comma-separated device parameter reply. Other tests check that syringe and method settings files
 * are written and read back, and that replies are judged by command type. Several tests set static
 * Command state (DeviceParams, CommunicationFailure, NewDeviceParamsSet), so each sets the values
 * it relies on before asserting. The syringe test replaces the file at
 * FilePathProvider.ToSyringeSettingsData and restores or deletes it in finally.
 */
extern alias Xpress;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xpress::XpressConfig;
using Xpress::XpressConfig.Models;
using Xpress::XpressConfig.Models.CommandLibrary;
using Xunit;
using static Xpress::XpressConfig.Models.CommandLibrary.Command;
using CmdList = Xpress::XpressConfig.Models.TemplateSettingsData.CmdListType;

namespace Talrenix.Tests
{
    public class XpressConfigTests
    {
        // Loop load 1.5 s, probe rinse 2, loop evacuation 1, vacuum macro on, extra loop rinse on,
        // rinse station fill 3, return probe off, macro mode 1 (vacuum), stir 0, equalization 0.5,
        // probe evacuation 1, rinse evacuation 2.
        private const string DEVICE_PARAMS = "1500,2000,1000,1,1,3000,0,1,0,500,1000,2000";

        private static TemplateSettingsData ShippedTemplate()
        {
            // The constructor reports problems through the out string, so an empty string means
            // the template loaded.
            var template = new TemplateSettingsData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandardXpressMacro.xml"), out var error);
            Assert.Equal(string.Empty, error);
            return template;
        }

        private static string[] Texts(CmdList section, MethodSettingsData method, SyringeSettingsData syringe = null)
        {
            // A fresh template is loaded on each call; the result is each built command's
            // FullCmdName, in template order.
            return new CommandFactory(ShippedTemplate().ReadTemplateSettingsData(section), method, syringe)
                .Commands.Select(c => c.FullCmdName).ToArray();
        }

        [Fact]
        public void EverySectionOfTheShippedTemplateBuildsItsCommands()
        {
            Command.DeviceParams = DEVICE_PARAMS;   // SET_PARAMS writes back the unit's last reply
            var template = ShippedTemplate();
            // Looping over every CmdList value covers each section; each must be non-empty and,
            // except DemoPS, give exactly one command per template entry.
            foreach (CmdList section in Enum.GetValues(typeof(CmdList)))
            {
                var data = template.ReadTemplateSettingsData(section);
                // The PULL_* commands of DemoPS need syringe settings; the command line hands none.
                if (section != CmdList.DemoPS)
                    Assert.Equal(data.Count, new CommandFactory(data, new MethodSettingsData(), null).Commands.Count);
                Assert.NotEmpty(data);
            }

            // Connect followed by ReadConfig must build exactly ACK, GET_DPTO and GET_PARAMS in
            // that order, with only ACK an action.
            var connect = new CommandFactory(template.ReadTemplateSettingsData(CmdList.Connect)
                .Concat(template.ReadTemplateSettingsData(CmdList.ReadConfig)).ToList(), new MethodSettingsData(), null).Commands;
            Assert.Equal(new[] { typeof(ACK), typeof(GET_DPTO), typeof(GET_PARAMS) }, connect.Select(c => c.GetType()));
            Assert.Equal(new[] { CommandType.Action, CommandType.Informative, CommandType.Informative }, connect.Select(c => c.CmdType).ToArray());
            // The command-line run writes every service-priority reply to the log file; only the
            // ServiceLog section may hold such commands.
            Assert.All(connect, c => Assert.NotEqual(MsgPriority.service, c.MessagePriority));
        }

        [Fact]
        public void MacroSectionsCarryTheMethodSettingsInTheirCommandTexts()
        {
            // GET_PARAMS stores its reply in the static Command.DeviceParams, trailing "\r"
            // included, and that seeds the method below.
            new GET_PARAMS().ReviewCmdResponse(DEVICE_PARAMS + "\r", out _);
            var method = new MethodSettingsData(Command.DeviceParams, true);

            // The whole ELE sequence is compared, so any added, dropped or reordered command
            // fails; the first text is the device reply with commas turned into hyphens.
            Assert.Equal(new[]
            {
                "@SET_PARAMS-" + DEVICE_PARAMS.Replace(',', '-'), "@MAC_STRT-0", "@VLV2LOAD", "@DPMP_ON", "@DPMP_OFF", "@VLV2INJECT", "@PROBE2RINSE",
                "@PPMP_ON-3500", "@PPMP_ON-0", "@PPMP_OFF", "@PPMP_ON-3000", ""
            }, Texts(CmdList.ELE, method));

            // As the command line applies its arguments: the settings fields change, the unit's
            // other fields (here the macro flag, field 3) go back as they were read.
            method.ExtraLoopRinse = false;
            method.LoopLoadValue = 2.5M;
            method.StirDelayValue = 1M;
            method.RinseEvacuationDelayValue = 0.75M;
            method.EnableVacuumMacro = false;
            var eld = Texts(CmdList.ELD, method);
            // Traced field by field: loop load 2.5 gives 2500 and extra loop rinse off gives 0 in
            // field 4, while field 3 stays 1 despite EnableVacuumMacro false; stir 1 gives 1000
            // and rinse evacuation 0.75 gives 750.
            Assert.Equal("@SET_PARAMS-2500-2000-1000-1-0-3000-0-1-1000-500-1000-750", eld[0]);
            Assert.Equal(new[] { "@PPMP_ON-0", "@PPMP_ON-3000" }, eld.Where(t => t.StartsWith("@PPMP_ON")));
            // MacroDisabled repeats ELD's SET_PARAMS text unchanged, then MAC_STRT-0 and an empty
            // text.
            Assert.Equal(new[] { eld[0], "@MAC_STRT-0", "" }, Texts(CmdList.MacroDisabled, method));
        }

        [Fact]
        public void SyringeSettingsAreWrittenAndReadBackAndSizeTheSyringePull()
        {
            var path = FilePathProvider.ToSyringeSettingsData;
            // The existing settings bytes are kept so that finally can put them back; if there was
            // no file, the one the test writes is deleted instead.
            var saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            var source = Path.GetTempFileName();
            try
            {
                File.WriteAllText(source, "<SyringeSettings><Address>2</Address><SyringeSize_mcl>1000</SyringeSize_mcl>" +
                    "<PlungerResolution>3000</PlungerResolution><Solution>Aqueous</Solution><LoopVolume>1</LoopVolume></SyringeSettings>");
                var method = new MethodSettingsData { SyringeSolutionIsOils = true, ActiveLoop = 1.36M, SyringeTotalSamplePullVolume = 0.5M, SyringeSpeed = 6M, SyringeRinseVolume = 4.5M };
                // The write lands at FilePathProvider's path, which the copy below reads back.
                new SyringeSettingsData(source, out _).WriteSyringeSettingsData(method);

                // Read through a copy: Mono's XDocument.Load takes the backslashes of the Windows path as a URI.
                File.Copy(path, source, true);
                var syringe = new SyringeSettingsData(source, out var error);
                Assert.Equal(string.Empty, error);
                var p = syringe.SyringeParams;
                // Address, size and resolution come from the source file; the solution becomes
                // "Oils" and the loop, pull, speed and rinse values come from the method.
                Assert.Equal((2, 1000M, 3000M, "Oils", 1.36M, 0.5M, 6M, 4.5M),
                    (p.Address, p.SyringeSize_mcl, p.PlungerResolution, p.Solution, p.LoopVolume, p.TotalPullVolume, p.SyringeSpeed, p.RinseVolume));

                var fromSyringe = new MethodSettingsData(DEVICE_PARAMS, p, true);
                Assert.Equal((2.85M, 4.35M), (fromSyringe.SyringeMinSampleVol, fromSyringe.SyringeMaxSampleVol));

                // 0.5 ml of a 1000 µl, 3000-step syringe is 1500 steps; at 6 ml/min that is 5 s,
                // and the velocity is twice 300 steps/s.
                var demo = Texts(CmdList.DemoPS, method, syringe);
                Assert.Equal(@"@\/2V600R", demo[0]);
                Assert.Contains(@"@\/2V600IA1500R", demo);
                // At 60 ml/min the pull lasts half a second, counted as one.
                method.SyringeSpeed = 60M;
                // Traced: 0.5 ml at 60 ml/min is 0.5 s, counted as 1 s, so 1500 steps/s, and twice
                // that is V3000.
                Assert.Contains(@"@\/2V3000IA1500R", Texts(CmdList.DemoPS, method, syringe));

                // The file's invariant decimals read back the same under a comma-decimal culture.
                var culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Assert.Equal(1.36M, new SyringeSettingsData(source, out _).SyringeParams.LoopVolume);
                }
                finally
                {
                    // Restoring in finally keeps a failed assert from leaving de-DE on the thread
                    // for later tests.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
            finally
            {
                File.Delete(source);
                if (saved != null) File.WriteAllBytes(path, saved); else File.Delete(path);
            }
        }

        [Fact]
        public void AnUnknownTemplateCommandIsRejected()
        {
            // "@NOPE" matches no command class, so the factory throws while building rather than
            // yielding a shorter list.
            var data = new[] { new CommandData { Name = "@NOPE", Type = "Action" } }.ToList();
            Assert.Throws<ArgumentException>(() => new CommandFactory(data, new MethodSettingsData(), null));
        }

        [Fact]
        public void RepliesAreJudgedByCommandType()
        {
            // Action: anything but a blank reply or an error pattern passes.
            var action = new VLV2LOAD(CommandType.Action);
            Assert.True(action.ReviewCmdResponse("OK:\r", out _));
            Assert.False(action.ReviewCmdResponse("Error:12 valve stalled\r", out var msg));
            // The failure message is the command text, a colon and a space, then the raw reply
            // with its "\r".
            Assert.Equal("@VLV2LOAD: Error:12 valve stalled\r", msg);
            Assert.False(action.ReviewCmdResponse(string.Empty, out msg));
            Assert.Contains("failed to respond in time", msg);

            // Advance (a macro statement): only the ">" prompt passes.
            var advance = new WAIT4SYR();
            Assert.True(advance.ReviewCmdResponse(">\r", out _));
            Assert.False(advance.ReviewCmdResponse("OK:\r", out _));

            // CommunicationFailure is static, so an error reply seen by any command sets it and a
            // ">" prompt clears it for all.
            advance.CommunicationAlive("Error:3 timeout");
            Assert.True(Command.CommunicationFailure);
            advance.CommunicationAlive(">\r");
            Assert.False(Command.CommunicationFailure);

            // Clearing the flag first proves that this reply is what set it.
            Command.NewDeviceParamsSet = false;
            Assert.True(new GET_PARAMS().ReviewCmdResponse(DEVICE_PARAMS + "\r", out _));
            Assert.True(Command.NewDeviceParamsSet);
            Assert.Equal(DEVICE_PARAMS + "\r", Command.DeviceParams);
        }

        [Fact]
        public void DeviceParametersSeedTheMethodSettings()
        {
            // The reply "120,15" supplies the pump timeout and refill values asserted last, so it
            // must be handled before the method settings are built.
            Assert.True(new GET_DPTO().ReviewCmdResponse("120,15\r", out _));
            var m = new MethodSettingsData(DEVICE_PARAMS + "\r", true);

            Assert.True(m.ContextSet);
            Assert.Equal((1.5M, 2M, 1M, 3M, 0M, 0.5M, 1M, 2M),
                (m.LoopLoadValue, m.ProbeRinseValue, m.LoopEvacuationDelayValue, m.RinseStationFillValue,
                 m.StirDelayValue, m.EqualizationDelayValue, m.TimeToEvacProbeValue, m.RinseEvacuationDelayValue));
            // Field 3 is 1 and the macro mode is 1, so the vacuum macro is on while the syringe
            // macro and the no-macro choice stay off.
            Assert.Equal((true, true, false, false, false), (m.EnableVacuumMacro, m.ExtraLoopRinse, m.EnableSyringeMacro, m.ReturnProbeToPreviousSample, m.EnableNoMaco));
            Assert.Equal((120, 15, true), (m.PumpTimeoutValue, m.RinseStationReFillValue, m.EnableVacASXPumpTimeout));
        }

        [Fact]
        public void MethodSettingsReadBackFromTheirIniFile()
        {
            var written = new MethodSettingsData(DEVICE_PARAMS, true) { EnableSyringeMacro = true, SyringeSolutionIsOils = true, ActiveLoop = 2M, SyringeSpeed = 30M };
            var path = Path.GetTempFileName();
            try
            {
                // Another section's key and a commented-out key ahead of the method's own are skipped.
                var lines = written.DataContextForFile().ToList();
                // The inserted line sits after the first written line, and the [Other] section
                // comes ahead; LoopLoadValue reading 1.5 rather than 7 or 9 shows both are
                // skipped.
                lines.Insert(1, "; DSA_LoadTime=7");
                File.WriteAllLines(path, new[] { "[Other]", "DSA_LoadTime=9" }.Concat(lines));
                var read = new MethodSettingsData(path);

                Assert.True(read.ContextSet && read.ValidFileVersion);
                Assert.Equal((1.5M, 2M, 3M, 2M, 30M, 2M), (read.LoopLoadValue, read.ProbeRinseValue, read.RinseStationFillValue, read.RinseEvacuationDelayValue, read.SyringeSpeed, read.ActiveLoop));
                Assert.Equal((true, true, true, true), (read.EnableVacuumMacro, read.EnableSyringeMacro, read.ExtraLoopRinse, read.SyringeSolutionIsOils));
                Assert.Equal((3.49M, 4.99M), (read.SyringeMinSampleVol, read.SyringeMaxSampleVol));

                // Keys missing from the file give the reader's defaults.
                File.WriteAllLines(path, new[] { "[DSA_Method]", "DSA_SolutionIsOils=0" });
                read = new MethodSettingsData(path);
                // Missing keys fall back to the defaults: -1 load time, loop 1.25, rinse 3.6 and
                // syringe macro off.
                Assert.Equal((-1M, 1.25M, 3.6M, false), (read.LoopLoadValue, read.ActiveLoop, read.SyringeRinseVolume, read.EnableSyringeMacro));

                File.WriteAllLines(path, new[] { "[DSA_Method]", "DSA_INI_Version=4", "DSA_LoadTime=2" });
                read = new MethodSettingsData(path);
                // A version 4 file is not accepted: both flags stay false and the load time is 0,
                // neither the file's 2 nor the default -1.
                Assert.False(read.ContextSet || read.ValidFileVersion);
                Assert.Equal(0M, read.LoopLoadValue);
            }
            finally
            {
                // The temp file is removed even when an assert fails.
                File.Delete(path);
            }
        }
    }
}

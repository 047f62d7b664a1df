/*
 * xUnit tests that pin the behaviour of the WelnoVia helpers: enum extensions, a registry wrapper,
 * an XML-configured fixed-width file parser, string, date, dictionary and conversion extensions,
 * and function memoization. MonoRegistry points Mono's registry at a fresh temp folder from its
 * static initializer, and the registry test reads MonoRegistry.Path so that this runs before
 * Registry is touched. Each test builds its own inputs, and temp folders get GUID names so
 * repeated runs do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using WelnoVia;
using WelnoVia.DataBase.EvolutionDb;
using WelnoVia.Enumerator;
using WelnoVia.Memoize;
using Xunit;

namespace WelnoVia.Tests
{
    /// <summary>Test helper: points Mono's registry at a folder of the tests before its first use.</summary>
    public static class MonoRegistry
    {
        /// <summary>
        /// Init runs once, the first time this field is read, so reading it is enough to set up the
        /// registry folder.
        /// </summary>
        public static readonly string Path = Init();

        private static string Init()
        {
            string dir = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "registry-" + Guid.NewGuid())).FullName;
            // Mono's registry reads this variable, so it has to be set before the first Registry
            // access.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
            return dir;
        }
    }

    public class UtilityTests
    {
        [Fact]
        public void EnumsGiveTheirTextsValuesAndOrder()
        {
            // Description and LocalizedDescription return different texts for the same member, so
            // both are pinned.
            Assert.Equal("Telefónico2", ECanal.Telefonico.Description());
            Assert.Equal("Telefónico", ECanal.Telefonico.LocalizedDescription());
            Assert.Equal("Activo por petición del agente", EEstadoSegmento.ActivoPA.LocalizedDescription());
            // A member with no localized text is expected to come back as its own name.
            Assert.Equal("None", EEstadoSegmento.None.LocalizedDescription());
            Assert.Equal("No Procesar", EUnassignedRegistersStrategy.NoProcess.LocalizedName());
            Assert.Equal("UDP", ETransportType.UDP.LocalizedName());
            Assert.True(ECanal.Email.IsActive());
            Assert.False(ECanal.Fax.IsActive());
            Assert.Equal(7, EEstadoSegmento.ActivoPA.ValueToInt32());
            Assert.Equal("2", ECanal.Fax.ValueToString());
            Assert.Equal("ciscocm", DBRConnectorType.CISCO.StringValue());
            Assert.Equal("CuotaMaxima", EEstadoSegmento.CuotaMaxima.ToString());
            // The input is given out of order, so the expected order can only come from sorting by
            // StringOrderUI.
            Assert.Equal(new[] { "Activo", "ActivoPA", "Pausado" },
                new[] { EEstadoSegmento.Pausado, EEstadoSegmento.ActivoPA, EEstadoSegmento.Activo }.OrderBy(e => e.StringOrderUI()).Select(e => e.ToString()));
            Assert.Equal("Sms", GenericEnum<ECanal>.GetLocalizedName(ECanal.Sms));
            // GenericEnum with a non-enum type argument has to throw rather than return text.
            Assert.Throws<ArgumentException>(() => GenericEnum<int>.GetLocalizedDescription(5));
        }

        [Fact]
        public void RegistryReadsValuesAndNamesOfAKey()
        {
            // Reading Path triggers MonoRegistry's initializer before Registry.LocalMachine is
            // used below.
            Assert.NotNull(MonoRegistry.Path);
            // CreateSubKey opens the key if it already exists, so the test can be run again.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\zaltevan\Tests\Registry"))
            {
                key.SetValue("LogsFile", "/tmp/daemon.log");
                key.SetValue("FileBytes", 2048);
            }
            var registry = new zaltevanRegistry(@"software\zaltevan\Tests\Registry");
            Assert.Equal("/tmp/daemon.log", registry["LogsFile"]);
            Assert.Equal(2048, registry.getIntValue("FileBytes", 0));
            // A missing name gives the supplied default from getIntValue and an empty string, not
            // null, from the indexer.
            Assert.Equal(7, registry.getIntValue("Missing", 7));
            Assert.Equal("", registry["Missing"]);
            Assert.True(registry.existsKey("FileBytes"));
            Assert.Equal(new[] { "FileBytes", "LogsFile" }, registry.GetValueNames().OrderBy(n => n));
            // The constructor must throw zaltevanException when the key does not exist.
            Assert.Throws<zaltevanException>(() => new zaltevanRegistry(@"software\zaltevan\Tests\NoSuchKey"));
        }

        [Fact]
        public void XmlConfiguredParserSplitsFixedWidthLines()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string config = Path.Combine(dir, "layout.xml"), data = Path.Combine(dir, "data.txt");
            // FIN is inclusive: Phone 0..8 takes 9 characters "600111222", Date 9..16 takes
            // "20240315", which comes out as "15/03/2024", and Time 17..20 takes "0930", which
            // comes out as "09:30".
            File.WriteAllText(config, "<Layout><NOMBRE>Calls</NOMBRE><COLUM_NUMBER>3</COLUM_NUMBER>" +
                "<KEY1>Phone</KEY1><INI1>0</INI1><FIN1>8</FIN1><TYPE1>texto</TYPE1>" +
                "<KEY2>Date</KEY2><INI2>9</INI2><FIN2>16</FIN2><TYPE2>fecha</TYPE2>" +
                "<KEY3>Time</KEY3><INI3>17</INI3><FIN3>20</FIN3><TYPE3>hora</TYPE3></Layout>");
            // In the second line Phone 0..8 is "  6003334", trimmed to "6003334", and Time 17..20
            // is four spaces, which gives "".
            File.WriteAllText(data, "600111222202403150930\r\n  600333420241231    \r\n");

            var parser = new zaltevanFileParserByXMLConfig(config, data);
            var rows = parser.m_DataSet.Tables[0].Rows;
            Assert.Equal("Calls", parser.m_sNombre);
            Assert.Equal(new object[] { "600111222", "15/03/2024", "09:30" }, rows[0].ItemArray);
            Assert.Equal(new object[] { "6003334", "31/12/2024", "" }, rows[1].ItemArray);

            // Built from the layout alone, the parser parses single lines into values keyed by the
            // KEYn names.
            var line = new zaltevanFileParserByXMLConfig(config).parseLine("600999888202501010805", 1);
            Assert.Equal("01/01/2025", line["Date"]);
            Assert.Equal("08:05", line["Time"]);
            // A line shorter than the layout must throw.
            Assert.Throws<zaltevanException>(() => parser.parseLine("too short", 2));
            File.WriteAllText(data, "600111222202403150930\r\nshort\r\n");
            // One short line makes the whole-file constructor throw instead of skipping that line.
            Assert.Throws<zaltevanException>(() => new zaltevanFileParserByXMLConfig(config, data));
        }

        [Fact]
        public void StringHelpersEncodeSplitAndConvert()
        {
            // GetMD5 equals the unprefixed hash with "0x" in front; its length of 34 is 2 prefix
            // characters plus 32 hex digits.
            Assert.Equal("0x" + "hola".GetMD5WithPrefix(""), "hola".GetMD5());
            Assert.Equal(34, "hola".GetMD5().Length);
            Assert.Equal("a&lt;b", "a<b".HtmlEncode());
            // Slash and NUL each become a space.
            Assert.Equal("a b c", "a/b\0c".FileNameEncode());
            Assert.Equal("abc", "abcdef".Left(3));
            Assert.True("b".In("a", "b"));
            // In compares case-sensitively unless a StringComparison is given.
            Assert.False("B".In("a", "b"));
            Assert.True("B".In(StringComparison.OrdinalIgnoreCase, "a", "b"));
            // Bare URLs become links quoted with single quotes, and [[text][url]] links use double
            // quotes. The javascript: link keeps only its text, and the blank line splits the text
            // into two paragraphs.
            string html = "see http://example.com/x\r\n\r\n[[docs][https://example.com/d]] [[bad][javascript:x]]".ToHtml();
            Assert.Contains("<a href='http://example.com/x'>http://example.com/x</a>", html);
            Assert.Contains("<a href=\"https://example.com/d\">docs</a> bad", html);
            Assert.Equal(2, html.Split(new[] { "<p>" }, StringSplitOptions.None).Length - 1);
            // A single line break becomes <br /> and does not start a new paragraph.
            Assert.Contains("<a href='http://a.com/x'>http://a.com/x</a><br />\r\n<a href='http://a.com/x'>http://a.com/x</a>",
                ("http://a.com/x" + Environment.NewLine + "http://a.com/x").ToHtml());
            Assert.Equal(new[] { "a:1", "b:2" }, "{\"a\":\"1\",\"b\":\"2\"}".SplitJson());
            Assert.Equal(42, "42".Get<int>());
            Assert.Null(((string)null).Get<int?>());
            Assert.Equal(true, "True".Get<bool>());
            // Assert.Throws matches the exact type, so the helper must throw a plain Exception for
            // text that is not a boolean.
            Assert.Throws<Exception>(() => "maybe".Get<bool>());
            Assert.True("Yes".IsTrueString());
            // Surrounding spaces are not trimmed, so " yes" is not true.
            Assert.False(" yes".IsTrueString());
            Assert.Equal("a-b", new[] { "a", "b" }.JoinAsString("-"));
        }

        [Fact]
        public void DateDictionaryObjectAndNumberHelpersFormatAndConvert()
        {
            var dt = new DateTime(2024, 3, 5, 1, 0, 7);
            Assert.Equal("20240305 01:00:07", dt.ToString(EDateFormat.IsoDateTime));
            // Zero parts are left out: 01:00:07 gives "1h 7s", and midnight gives "0s".
            Assert.Equal("1h 7s", dt.ToString(EDateFormat.StringTime));
            Assert.Equal("0s", dt.Date.ToString(EDateFormat.StringTime));
            // 3665 seconds is 3600 + 60 + 5. For 120, passing false drops the zero seconds part.
            Assert.Equal("1h 1m 5s", 3665.ToStringDuration());
            Assert.Equal("2m 0s", 120L.ToStringDuration());
            Assert.Equal("2m", 120.ToStringDuration(false));

            // The right-hand dictionary wins on a duplicate key.
            var merged = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }.MergeLeft(new Dictionary<string, int> { { "b", 3 } });
            Assert.Equal(3, merged["b"]);
            var values = new Dictionary<string, object>();
            values.AddOrUpdate("k", 1);
            values.AddOrUpdate("k", 2);
            Assert.Equal(2, values["k"]);

            Assert.Null(DBNull.Value.ToNullable());
            Assert.Equal(5L, "5".ToLongNullable());
            Assert.Equal(-1, "x".ToIntNullable(-1));
            Assert.Equal(ECanal.Sms, "Sms".ToEnum(ECanal.Email));
            // "1000" names no defined member, so the default Email is returned.
            Assert.Equal(ECanal.Email, "1000".ToEnum(ECanal.Email));
            Assert.Equal(TimeSpan.FromSeconds(125), 125.ToTimeSpanNullable());

            var xml = XElement.Parse("<a><b>text</b></a>");
            Assert.Equal("text", xml.GetElement("b").GetValue());
            // GetElement on a missing element still allows chaining, and GetValue then gives null.
            Assert.Null(xml.GetElement("c").GetElement("d").GetValue());
        }

        [Fact]
        public void MemoizeCallsOnceAndAgainAfterItsTime()
        {
            int calls = 0;
            Func<int> once = (() => ++calls);
            once = once.Memoize();
            // The sum is 1 only if both calls return 1, which means the lambda ran once.
            Assert.Equal(1, once() + once() - 1);
            Func<int, int> square = x => { calls++; return x * x; };
            square = square.Memoize();
            Assert.Equal(9, square(3) + square(3) - 9);
            // One call from once plus one from square gives 2, so square(3) ran once.
            Assert.Equal(2, calls);

            Func<int> timed = () => ++calls;
            // The cached value lives for 50 ms, and the 80 ms sleep below outlasts it.
            timed = timed.Memoize(TimeSpan.FromMilliseconds(50));
            int first = timed();
            Assert.Equal(first, timed());
            System.Threading.Thread.Sleep(80);
            Assert.Equal(first + 1, timed());
            Func<int, int> timedSquare = x => { calls++; return x * x; };
            timedSquare = timedSquare.Memoize(TimeSpan.FromMilliseconds(50));
            int before = calls;
            timedSquare(2); timedSquare(2);
            System.Threading.Thread.Sleep(80);
            timedSquare(2);
            // Two calls inside the lifetime and one after it add exactly 2 underlying calls.
            Assert.Equal(before + 2, calls);

            // A function that throws is called again, not remembered as its default.
            Func<int> failsFirst = () => { if (++calls == before + 3) throw new InvalidOperationException(); return calls; };
            // The first call brings calls to before + 3 and throws. The second call runs again and
            // returns before + 4.
            Func<int> memo = failsFirst.Memoize();
            Assert.Throws<InvalidOperationException>(() => memo());
            Assert.Equal(before + 4, memo());
        }
    }
}

/*
 * Checks XmlComments by running the built Free.dll as its own process and matching what it prints,
 * by reading Current from members of this class, and by building ids for a nested type's members.
 * Summaries of this class come from the documentation file beside the test assembly, so the build
 * has to produce that file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Free.Tests {
   public class XmlCommentsTests {

      [Fact]
      public void ProgramPrintsTheComments() {
         // Standard input is redirected and closed at once, so the program's final wait for enter
         // ends instead of blocking.
         ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Free.dll")) {
            RedirectStandardInput = true, RedirectStandardOutput = true
         };
         using( Process program = Process.Start(start) ) {
            program.StandardInput.Close();
            // Reading all output before waiting keeps a full pipe from stalling the program, and
            // turning line ends into \n lets the patterns match on every platform.
            string output = program.StandardOutput.ReadToEnd().Replace("\r\n", "\n");
            Assert.True(program.WaitForExit(60000));

            // The runtime's types take their comments from the SDK reference pack, and these ids
            // show each prefix: T, M with parameter types, P, E, and #ctor for a constructor.
            Assert.Contains("<member name=\"T:System.Int32\"><summary>Represents a 32-bit signed integer.</summary></member>", output);
            Assert.Contains("<member name=\"M:System.Collections.Stack.Push(System.Object)\"><summary>Inserts an object", output);
            Assert.Contains("<member name=\"P:System.Collections.Specialized.NameValueCollection.AllKeys\"><summary>Gets all the keys", output);
            Assert.Contains("<member name=\"E:System.AppDomain.UnhandledException\"><summary>Occurs when an exception is not caught.</summary></member>", output);
            Assert.Contains("<member name=\"M:System.EventArgs.#ctor\"><summary>Initializes a new instance", output);
            Assert.Contains("-- COMMENTS FOR CURRENT METHOD --\n<member name=\"M:Free.XmlCommentsTestHarness.Run\" />\n", output);
            Assert.Contains("-- COMMENTS FOR PROPERTY ACCESSOR --\n\n", output);
            Assert.Contains("-- COMMENTS FOR EVENT ACCESSORS --\n<summary>\n            Both accessors only print;", output);
            Assert.Matches("</summary>\n<remarks />\n<member name=\"M:Free.XmlCommentsTestHarness.Finalize\"><summary>\\s+Runs on the finalizer thread"
                           + "[^<]+</summary></member>\nHit \"enter\" to exit...\n$", output);
         }
      }

      /// <summary>Read from a method.</summary>
      private XmlComments FromMethod() {
         // Current takes the frame above its getter, which is this method, and the method's id has
         // no parentheses because it has no parameters.
         return XmlComments.Current;
      }

      /// <summary>Read from a property.</summary>
      private XmlComments FromProperty {
         // This getter is a special-name method, so Current maps it to the FromProperty property
         // and returns that property's summary.
         get { return XmlComments.Current; }
      }

      private XmlComments _fromEvent;

      /// <summary>Read from an event.</summary>
      /// <remarks>Its remove accessor keeps what Current gives.</remarks>
      private event EventHandler FromEvent {
         add { }
         remove { _fromEvent = XmlComments.Current; }
      }

      [Fact]
      public void CurrentIsTheCallingMember() {
         Assert.Equal("M:Free.Tests.XmlCommentsTests.FromMethod", FromMethod().AllComments.Attributes["name"].Value);
         Assert.Equal("Read from a method.", FromMethod().Summary.InnerText);
         Assert.Equal("Read from a property.", FromProperty.Summary.InnerText);
         // Removing a handler runs the remove accessor, which maps to the event's E: id and stores
         // the result.
         FromEvent -= null;
         Assert.Equal("E:Free.Tests.XmlCommentsTests.FromEvent", _fromEvent.AllComments.Attributes["name"].Value);
         Assert.Equal("Its remove accessor keeps what Current gives.", _fromEvent.Remarks.InnerText);
      }

      /// <summary>A nested type.</summary>
      public class Nested {
         /// <summary>Takes parameters.</summary>
         public Nested(int count, string[] names, Nested other) { }

         public void Undocumented() { }
      }

      [Fact]
      public void LooksUpEachKindById() {
         Assert.Equal("A nested type.", new XmlComments(typeof(Nested)).Summary.InnerText);
         XmlComments constructor = new XmlComments(typeof(Nested).GetConstructors()[0]);
         // The + of the nested type becomes a dot, .ctor becomes #ctor, and the array parameter
         // keeps its FullName System.String[].
         Assert.Equal("M:Free.Tests.XmlCommentsTests.Nested.#ctor(System.Int32,System.String[],Free.Tests.XmlCommentsTests.Nested)",
                      constructor.AllComments.Attributes["name"].Value);
         Assert.Equal("Takes parameters.", constructor.Summary.InnerText);

         XmlComments undocumented = new XmlComments(typeof(Nested).GetMethod("Undocumented"));
         // An undocumented member gets an empty element carrying only its id, and Summary and
         // Remarks give new empty elements.
         Assert.Equal("<member name=\"M:Free.Tests.XmlCommentsTests.Nested.Undocumented\" />", undocumented.AllComments.OuterXml);
         Assert.Equal("<summary />", undocumented.Summary.OuterXml);
         Assert.Equal("<remarks />", undocumented.Remarks.OuterXml);
      }

   }
}

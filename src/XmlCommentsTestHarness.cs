using System;
using System.Collections;
using System.Collections.Specialized;

namespace Free {
   class XmlCommentsTestHarness {

      [STAThread]
      private static void Main(string[] args) {
         // The instance is only referenced during Run, so afterwards it is unreachable and the
         // collection below can finalize it.
         new XmlCommentsTestHarness().Run();

         // Provoke a finalization so we can see how XmlComments performs during such an eventuality.
         GC.Collect();
         // Blocks until the finalizer has written its output, so that output appears before the
         // exit prompt.
         GC.WaitForPendingFinalizers();

         Console.WriteLine("Hit \"enter\" to exit...");
         Console.ReadLine();
      }

      /// <summary>
      /// Runs on the finalizer thread rather than the Main thread, so XmlComments.Current is
      /// exercised from an unusual call context.
      /// </summary>
      ~XmlCommentsTestHarness() {
         // You should be able to fetch XmlComments instances at any time, even if the harness's
         // thread has been aborted and GC has occurred, so let's test that.
         Console.WriteLine(XmlComments.Current.AllComments.OuterXml);
      }

      public void Run() {
         
         // Get some documentation for a given Type from CLR
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR A TYPE --");
         Console.WriteLine(new XmlComments( typeof(int) ).AllComments.OuterXml);
         
         // Get documentation for a given CLR MethodInfo instance
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR A METHOD --");
         Console.WriteLine( new XmlComments( typeof(Stack).GetMethod("Push") ).AllComments.OuterXml);
         
         // Get documentation for a given CLR PropertyInfo instance
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR A PROPERTY --");
         Console.WriteLine( new XmlComments( typeof(NameValueCollection).GetProperty("AllKeys") ).AllComments.OuterXml);
         
         // Get documentation for a given CLR EventInfo instance
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR AN EVENT --");
         Console.WriteLine( new XmlComments( typeof(AppDomain).GetEvent("UnhandledException") ).AllComments.OuterXml);

         // Get some documentation for a given ConstructorInfo instance
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR A CONSTRUCTOR --");
         // An empty Type array selects the parameterless constructor.
         Console.WriteLine(new XmlComments( typeof(EventArgs).GetConstructor(new Type[] { }) ).AllComments.OuterXml);


         // Get a MethodInfo for the calling method, and its documentation, all at runtime
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR CURRENT METHOD --");        
         Console.WriteLine(XmlComments.Current.AllComments.OuterXml );

         // From a Property's getter or setter, volunteer the appropriate chunks of Property XML documentation.
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR PROPERTY ACCESSOR --");
         Console.WriteLine(SomeProperty);

         // From an Event's adder or remover, volunteer the appropriate chunks of Event XML documentation
         Console.WriteLine(Environment.NewLine + "-- COMMENTS FOR EVENT ACCESSORS --");
         // Implicitly calls "event add" and "event remove"
         MyEvent += new EventHandler(DummyEventHandler);
         MyEvent -= new EventHandler(DummyEventHandler);
      }

      public string SomeProperty {
         get { 
            // Trim drops the whitespace surrounding the summary text.
            return XmlComments.Current.Summary.InnerText.Trim();
         }
      }

      /// <summary>
      /// Both accessors only print; no delegate is ever kept, so adding and removing handlers
      /// changes nothing.
      /// </summary>
      public event EventHandler MyEvent {
         add { 
            Console.WriteLine(XmlComments.Current.Summary.OuterXml);
         }
         remove { 
            Console.WriteLine(XmlComments.Current.Remarks.OuterXml);
         }
      }

      private void DummyEventHandler(object sender, EventArgs e) {
         // Do nothing
      }

   } // class

} // namespace Free

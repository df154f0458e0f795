/*
 * Checks that one AdditionalFunctionEventArgs carries a call's name and parameters to its handler
 * and brings its ReturnValue back, that overwriting the array from GetParameters leaves the stored
 * parameters unchanged, and that null parameters stay null.
 */
using System;
using Free.ExpressionEvaluation;
using Xunit;

namespace Free.Tests {
   public class AdditionalFunctionEventArgsTests {

      [Fact]
      public void CarriesOneCallToItsHandler() {
         EventHandler<AdditionalFunctionEventArgs> functionFound = (sender, e) => {
            object[] parameters = e.GetParameters();
            e.ReturnValue = e.Name + ":" + parameters[0];
            parameters[0] = "changed";
         };
         AdditionalFunctionEventArgs call = new AdditionalFunctionEventArgs("twice", new object[] { 21 });
         functionFound(null, call);

         Assert.Equal("twice:21", call.ReturnValue);
         Assert.Equal(new object[] { 21 }, call.GetParameters());
         Assert.Null(new AdditionalFunctionEventArgs("none", null).GetParameters());
      }

   }
}

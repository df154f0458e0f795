using System;

namespace Free.ExpressionEvaluation {
   public class AdditionalFunctionEventArgs : EventArgs {

      public AdditionalFunctionEventArgs(string name, object[] parameters) {
         _name = name;
         _parameters = parameters;
      }

      private object[] _parameters;
      private object _return;

      /// <summary>
      /// Gets the name of the function to be evaluated.
      /// </summary>
      public string Name {
         get { return _name; }
      }
      /// <summary>
      /// The initializer runs before the constructor body, so a null name still leaves Name null.
      /// </summary>
      private string _name = "";

      /// <summary>
      /// Gets or sets the return value of the function. 
      /// This value should be set by the handler of the FunctionFound event.
      /// </summary>
      public object ReturnValue {
         get { return _return; }
         set { _return = value; }
      }

      /// <summary>
      /// Gets a copy of the parameters object.
      /// </summary>
      /// <returns>null if no parameters, a copy of the parameters 
      /// list otherwise</returns>
      public object[] GetParameters() {
         // A null list stays null rather than becoming an empty array.
         if( _parameters == null ) {
            return null;
         }
         
         // A shallow copy: handlers cannot replace the caller's array slots, but mutable elements
         // are still shared.
         object[] copy = new object[_parameters.Length];
         Array.Copy(_parameters, copy, copy.Length);
         return copy;
      }

   }

}

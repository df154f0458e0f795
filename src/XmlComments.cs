using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;

namespace Free {
   /// <summary>
   /// The XML documentation comments of one member, read from the documentation file of the
   /// member's assembly.
   /// </summary>
   public class XmlComments {

      private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                                          | BindingFlags.Static | BindingFlags.DeclaredOnly;

      // Each documentation file is read once; null stands for a file that is not there.
      private static readonly Dictionary<string, XmlDocument> _documents = new Dictionary<string, XmlDocument>();

      public XmlComments(MemberInfo member) {
         string id = MemberId(member);
         XmlDocument document = DocumentationOf(member.Module.Assembly);
         if( document != null ) {
            _allComments = document.SelectSingleNode("/doc/members/member[@name='" + id + "']");
         }
         if( _allComments == null ) {
            XmlElement empty = new XmlDocument().CreateElement("member");
            empty.SetAttribute("name", id);
            _allComments = empty;
         }
      }

      private XmlNode _allComments;

      /// <summary>
      /// Gets the member's &lt;member&gt; element, empty where the documentation has no entry for it.
      /// </summary>
      public XmlNode AllComments {
         get { return _allComments; }
      }

      /// <summary>
      /// Gets the &lt;summary&gt; element, or an empty one.
      /// </summary>
      public XmlNode Summary {
         get { return Part("summary"); }
      }

      /// <summary>
      /// Gets the &lt;remarks&gt; element, or an empty one.
      /// </summary>
      public XmlNode Remarks {
         get { return Part("remarks"); }
      }

      /// <summary>
      /// Gets the comments of the method that reads this property, or of the property or event
      /// whose accessor that method is.
      /// </summary>
      public static XmlComments Current {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get {
            MethodBase method = new StackFrame(1).GetMethod();
            Type type = method.DeclaringType;
            MemberInfo member = method;
            if( method.IsSpecialName ) {
               member = type.GetProperties(Declared).FirstOrDefault(p => p.GetGetMethod(true) == method || p.GetSetMethod(true) == method)
                  ?? (MemberInfo)type.GetEvents(Declared).FirstOrDefault(e => e.GetAddMethod(true) == method || e.GetRemoveMethod(true) == method)
                  ?? method;
            }
            return new XmlComments(member);
         }
      }

      private XmlNode Part(string name) {
         return _allComments[name] ?? _allComments.OwnerDocument.CreateElement(name);
      }

      /// <summary>
      /// The id that the C# compiler gives the member in a documentation file.
      /// </summary>
      private static string MemberId(MemberInfo member) {
         Type type = member as Type;
         if( type != null ) {
            return "T:" + TypeName(type);
         }
         string prefix = member is PropertyInfo ? "P:" : member is EventInfo ? "E:" : member is FieldInfo ? "F:" : "M:";
         // Constructors are named .ctor, written #ctor.
         string id = prefix + TypeName(member.DeclaringType) + "." + member.Name.Replace('.', '#');
         MethodBase method = member as MethodBase;
         if( method != null && method.GetParameters().Length > 0 ) {
            id += "(" + string.Join(",", method.GetParameters().Select(p => TypeName(p.ParameterType))) + ")";
         }
         return id;
      }

      private static string TypeName(Type type) {
         return (type.FullName ?? type.Name).Replace('+', '.');
      }

      /// <summary>
      /// Reads the .xml file beside the assembly. The runtime's own assemblies have none there, so
      /// theirs comes from the SDK's reference pack, where System.Runtime documents what
      /// System.Private.CoreLib holds.
      /// </summary>
      private static XmlDocument DocumentationOf(Assembly assembly) {
         string file = Path.ChangeExtension(assembly.Location, ".xml");
         if( !File.Exists(file) ) {
            string name = assembly.GetName().Name;
            Version version = Environment.Version;
            file = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", "..", "packs", "Microsoft.NETCore.App.Ref",
                                version.ToString(), "ref", "net" + version.Major + "." + version.Minor,
                                (name == "System.Private.CoreLib" ? "System.Runtime" : name) + ".xml");
         }
         lock( _documents ) {
            XmlDocument document;
            if( !_documents.TryGetValue(file, out document) ) {
               if( File.Exists(file) ) {
                  document = new XmlDocument();
                  document.Load(file);
               }
               _documents[file] = document;
            }
            return document;
         }
      }

   } // class

} // namespace Free

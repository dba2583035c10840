// Stand-in for the template host's engine assembly, which no registry serves. It holds only what
// the template and the example call: a template renders its child controls into one writer.
namespace CodeSmith.Engine {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;

    public enum CodeTemplateOutputType {
        Normal
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OptionalAttribute : Attribute {
    }

    public delegate void RenderMethod(TextWriter writer, Control control);

    public interface ICodeTemplateInfo {
        DateTime DateCreated { get; }
        DateTime DateModified { get; }
        string Description { get; }
        string DirectoryName { get; }
        string FileName { get; }
        string FullPath { get; }
        string CodeBehind { get; }
        string Language { get; }
        string TargetLanguage { get; }
        string TemplateEncoding { get; }
        CodeTemplateOutputType OutputType { get; }
        string CodeSmithVersion { get; }
        string[] FileDependencies { get; }
        string[] AssemblyDependencies { get; }
        string GetContent();
        void Refresh();
    }

    public abstract class Control {
        public abstract void Render(TextWriter writer);
    }

    public class DelegateControl : Control {
        public RenderMethod RenderMethod { get; set; }

        public override void Render(TextWriter writer) {
            this.RenderMethod(writer, this);
        }
    }

    public abstract class CodeTemplate {
        protected CodeTemplate() {
            this.SetPropertyDefaults();
        }

        public abstract ICodeTemplateInfo CodeTemplateInfo { get; }

        public List<Control> Controls { get; } = new List<Control>();

        /// <summary>
        /// The writer that Render was given, so text written here and through a control's writer
        /// comes out in the order it is written.
        /// </summary>
        public TextWriter Response { get; private set; }

        public void Render(TextWriter writer) {
            this.Response = writer;
            this.Controls.Clear();
            this.CreateChildControls();
            foreach (Control control in this.Controls) {
                control.Render(writer);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName) {
        }

        protected virtual void CreateChildControls() {
        }

        protected virtual void SetPropertyDefaults() {
        }

        protected virtual void SetUnknownDirectiveAttributes() {
        }

        protected void ParseDefaultValue(PropertyInfo property, string value) {
            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            property.SetValue(this, converter.ConvertFromInvariantString(value));
        }
    }
}

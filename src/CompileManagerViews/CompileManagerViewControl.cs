/*
 * Document view control that fills itself with a single compile manager control, exposes it and
 * takes its shortcut context from it. As a document view it holds no data to save. It is never
 * modified, ignores attempts to set Modified, and throws NotSupportedException on load or save.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Devart.Shell;
using Devart.Shell.Controls;

namespace CompileManagerViews
{
    class CompileManagerViewControl : ToolWindowControl, IDocumentViewControl
    {
        private CompileManagerControl _compileManagerView;
        private IDocument _document;


        public CompileManagerViewControl()
        {
            _compileManagerView = new CompileManagerControl();
            // Docking to fill makes the inner control take the whole area of this control.
            _compileManagerView.Dock = DockStyle.Fill;
            this.Controls.Add(_compileManagerView);
        }

        public CompileManagerControl CompileManagerView
        {
            get { return _compileManagerView; }
        }

        public override string ShortcutContext
        {
            get { return this.CompileManagerView.ShortcutContext; }
        }

        #region IDocumentView Members

        public IDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }

        public bool HasDataToSerialize
        {
            get { return false; }
        }

        public bool Modified
        {
            get { return false; }
            set {  }
        }

        public event EventHandler Changed;

        public void LoadFromXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void SaveToXml(XmlWriter writer, bool reduceFileSize = false)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

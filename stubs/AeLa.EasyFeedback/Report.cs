// Stand-in for AeLa.EasyFeedback.Report, ReportSection and Utility.FileAttachment (Easy Feedback): a feedback report of
// titled text sections, labels, a target list, a screenshot and attached files.
using System.Collections.Generic;
using System.IO;
using System.Text;
using AeLa.EasyFeedback.APIs;
using AeLa.EasyFeedback.Utility;

namespace AeLa.EasyFeedback
{
    public class Report
    {
        private readonly List<ReportSection> _sections = new List<ReportSection>();

        public string Title { get; set; }
        public List List { get; } = new List();
        public List<Label> Labels { get; } = new List<Label>();
        public byte[] Screenshot { get; set; }
        public List<FileAttachment> Attachments { get; } = new List<FileAttachment>();

        public ReportSection this[string title] => _sections.Find(s => s.Title == title);

        public bool HasSection(string title)
        {
            return this[title] != null;
        }

        public void AddSection(string title)
        {
            _sections.Add(new ReportSection(title));
        }

        public void AddLabel(Label label)
        {
            Labels.Add(label);
        }

        public void AttachFile(string name, string filePath)
        {
            Attachments.Add(new FileAttachment(name, File.ReadAllBytes(filePath)));
        }

        public string GetLocalFileText()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(Title);
            text.AppendLine();
            text.Append(ToString());
            return text.ToString();
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (ReportSection section in _sections)
            {
                text.AppendLine("## " + section.Title);
                text.AppendLine(section.ToString());
            }
            return text.ToString();
        }
    }

    public class ReportSection
    {
        private readonly StringBuilder _text = new StringBuilder();

        public ReportSection(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public void AppendLine(string line)
        {
            _text.AppendLine(line);
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}

namespace AeLa.EasyFeedback.Utility
{
    public class FileAttachment
    {
        public FileAttachment(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public byte[] Data { get; }
    }
}

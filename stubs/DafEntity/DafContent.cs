// Stands in for the DafEntity library, which can't be had here.
// Its format is its own: one "name = value" a line.
using System;
using System.Collections.Generic;

namespace DafEntity.DataFile
{
    public class DafContent
    {
        private readonly List<DafElement> _elements = new List<DafElement>();

        public DafContent(string content)
        {
            foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = line.IndexOf('=');

                if (separator > 0)
                {
                    _elements.Add(new DafElement(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
                }
            }
        }

        public DafElement GetByName(string name)
        {
            return _elements.Find(element => element.Name == name);
        }
    }

    public class DafElement
    {
        private readonly string _value;

        internal DafElement(string name, string value)
        {
            Name = name;
            _value = value;
        }

        internal string Name { get; }

        public string GetStringValue()
        {
            return _value;
        }
    }
}

/*
 * Stands in for Revit's API (Autodesk.Revit.DB and the namespaces beside it) so the add-in runs
 * without Revit: a plain in-memory document holding only what the add-in's code calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        /// <summary>
        /// Ignores geometryCurve and only records the view, unlike Revit, which builds the detail
        /// curve from that geometry.
        /// </summary>
        public DB.DetailCurve NewDetailCurve(DB.View view, DB.Curve geometryCurve) =>
            document.New(new DB.DetailCurve { OwnerViewId = view.Id });
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory : long { OST_TextNotes = -2000300, OST_RasterImages = -2000560 }
    public enum ViewDuplicateOption { Duplicate, WithDetailing }

    public class ElementId
    {
        public ElementId(long value) { Value = value; }
        public long Value { get; }
        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class Curve { }

    public class Line : Curve
    {
        /// <summary>
        /// Ignores both points and returns an empty line, unlike Revit, which builds a line between
        /// them and throws when they are too close.
        /// </summary>
        public static Line CreateBound(XYZ start, XYZ end) => new Line();
    }

    public class Category
    {
        public Category(BuiltInCategory category) { Id = new ElementId((long)category); }
        public ElementId Id { get; }
    }

    public class Parameter
    {
        string value;
        public Parameter(string value = null) { this.value = value; }
        /// <summary>
        /// Sets the value with no open transaction, unlike Revit, where changing a parameter
        /// outside a transaction throws.
        /// </summary>
        public bool Set(string value) { this.value = value; return true; }
        public string AsString() => value;
    }

    public class Element
    {
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public Category Category { get; set; }
        public string Name { get; set; }
        public XYZ Position { get; set; }
        public ElementId OwnerViewId { get; set; }
        internal Dictionary<string, Parameter> Parameters { get; private set; } = new Dictionary<string, Parameter>();

        public Parameter LookupParameter(string name) => Parameters.TryGetValue(name, out var p) ? p : null;

        // A new element of the same kind and values, moved by the translation when one is given.
        internal Element CopyIn(XYZ translation)
        {
            var copy = (Element)MemberwiseClone();
            copy.Position = translation == null ? Position : Position + translation;
            copy.Parameters = Parameters.ToDictionary(p => p.Key, p => new Parameter(p.Value.AsString()));
            return Document.New(copy);
        }
    }

    public class Document
    {
        readonly SortedDictionary<long, Element> elements = new SortedDictionary<long, Element>();
        long nextId = 100;
        internal bool InTransaction;

        public Document() { Create = new Creation.Document(this); }
        public Creation.Document Create { get; }
        public View ActiveView { get; set; }
        /// <summary>
        /// Always true, unlike Revit, where objects of a closed document turn invalid.
        /// </summary>
        public bool IsValidObject => true;
        public IEnumerable<Element> Elements => elements.Values;

        // The host's way to fill the document, as opening a file does, so it needs no transaction.
        public T Add<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(nextId++);
            elements[element.Id.Value] = element;
            return element;
        }

        internal T New<T>(T element) where T : Element { Changing(); return Add(element); }

        void Changing()
        {
            if (!InTransaction) throw new InvalidOperationException("The document can be changed only inside a started transaction.");
        }

        public Element GetElement(ElementId id) => elements.TryGetValue(id.Value, out var e) ? e : null;

        public void Delete(ElementId id) { Changing(); elements.Remove(id.Value); }
    }

    public class Transaction : IDisposable
    {
        readonly Document document;
        bool started;
        public Transaction(Document document, string name) { this.document = document; }

        public void Start()
        {
            if (document.InTransaction) throw new InvalidOperationException("Another transaction is already open.");
            document.InTransaction = started = true;
        }

        public void Commit() => Dispose();

        /// <summary>
        /// Changes stay whether or not Commit ran, unlike Revit, where disposing a started
        /// transaction that was not committed rolls it back.
        /// </summary>
        public void Dispose()
        {
            if (started) document.InTransaction = started = false;
        }
    }

    public class DetailCurve : Element { }

    public class View : Element
    {
        /// <summary>
        /// The option is ignored and only the view element is copied, unlike Revit, where
        /// WithDetailing also copies the view's detail elements.
        /// </summary>
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            var copy = CopyIn(null);
            copy.Name = Name + " Copy " + copy.Id;
            return copy.Id;
        }
    }

    public class ViewSheet : View { }
    public class ViewSchedule : View { }

    public class Viewport : Element
    {
        public Viewport() { Parameters["Detail Number"] = new Parameter(); }
        public ElementId ViewId { get; set; }
        public XYZ GetBoxCenter() => Position;

        // Revit places a view on one sheet only.
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (document.Elements.OfType<Viewport>().Any(v => v.ViewId.Equals(viewId)))
                throw new ArgumentException("The view is already placed on a sheet.");
            return document.New(new Viewport { OwnerViewId = viewSheetId, ViewId = viewId, Position = point });
        }
    }

    public class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get; set; }
        public XYZ Point => Position;

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin) =>
            document.New(new ScheduleSheetInstance { OwnerViewId = viewSheetId, ScheduleId = scheduleId, Position = origin });
    }

    public class ElementSet { }

    public static class ElementTransformUtils
    {
        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation) =>
            elementsToCopy.Select(id => document.GetElement(id).CopyIn(translation).Id).ToList();
    }
}

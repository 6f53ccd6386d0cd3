/*
 * Exercises XmlUtil: its attribute helpers, creating elements from a path, cloning and finding
 * nodes, and merging a source document into a destination, steered by underscore-prefixed control
 * attributes. Each case loads fresh XML through Load and compares OuterXml, so the expected
 * strings follow XmlDocument's output, with a space before the slash of an empty element. The
 * merge theory gives one control attribute per row, with its destination, source and expected
 * result.
 */
using System;
using System.Xml;
using Beldavia.Lib.Xml;
using Xunit;

namespace Beldavia.Tests
{
	public class XmlUtilTests
	{
		private static XmlElement Load(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void AttributeHelpersReadSetAndRemoveAttributes()
		{
			XmlElement node = Load("<n i=\"7\" d=\"2026-12-13\" b=\"true\" s=\"x\"/>");

			Assert.True(XmlUtil.AttributeExists(node, "i"));
			Assert.False(XmlUtil.AttributeExists(node, "z"));
			Assert.Equal("x", XmlUtil.GetAttibute(node, "s").Value);
			Assert.Null(XmlUtil.GetAttibute(null, "s"));
			// A missing attribute reads as an empty string without a default and as the default
			// with one. For ints, an unparsable value and a missing one both give the default 5,
			// while a missing int with no default throws FormatException, as the next test checks.
			Assert.Equal("", XmlUtil.GetAttributeValue(node, "z"));
			Assert.Equal("none", XmlUtil.GetAttributeValue(node, "z", "none"));
			Assert.Equal(7, XmlUtil.GetAttributeValueAsInt(node, "i"));
			Assert.Equal(5, XmlUtil.GetAttributeValueAsInt(node, "s", 5));
			Assert.Equal(5, XmlUtil.GetAttributeValueAsInt(node, "z", 5));
			Assert.Equal(new DateTime(2026, 12, 13), XmlUtil.GetAttributeValueAsDateTime(node, "d"));
			Assert.Equal(DateTime.MinValue, XmlUtil.GetAttributeValueAsDateTime(node, "z", DateTime.MinValue));
			Assert.True(XmlUtil.GetAttributeValueAsBool(node, "b"));
			Assert.Equal("true", XmlUtil.BooleanToString(true));
			Assert.Equal("false", XmlUtil.BooleanToString(false));

			XmlUtil.SetAttribute(node, "s", "y");
			// Setting a value to null removes the attribute, so b goes just as d does through
			// RemoveAttribute.
			XmlUtil.SetAttribute(node, "b", null);
			XmlUtil.RemoveAttribute(node, "d");
			Assert.Equal("<n i=\"7\" s=\"y\" />", node.OuterXml);
		}

		[Fact]
		public void AttributeHelpersRejectWhatTheyCannotUse()
		{
			XmlNode text = Load("<n>t</n>").FirstChild;

			Assert.Throws<ArgumentNullException>(() => XmlUtil.AttributeExists(null, "a"));
			// A text node has no attributes, so the helpers refuse it with ArgumentException
			// rather than ArgumentNullException.
			Assert.Throws<ArgumentException>(() => XmlUtil.AttributeExists(text, "a"));
			Assert.Throws<ArgumentException>(() => XmlUtil.RemoveAttribute(text, "a"));
			Assert.Throws<ArgumentException>(() => XmlUtil.SetAttribute(text, "a", "v"));
			Assert.Throws<ArgumentException>(() => XmlUtil.SetAttribute(Load("<n/>"), "", "v"));
			Assert.Throws<FormatException>(() => XmlUtil.GetAttributeValueAsInt(Load("<n/>"), "a"));
		}

		[Fact]
		public void AddXmlAttributesOverwritesOrKeepsAndSkipsIgnoredNames()
		{
			XmlElement target = Load("<t a=\"old\"/>");
			XmlAttributeCollection attributes = Load("<s a=\"new\" b=\"1\" c=\"2\"/>").Attributes;

			XmlUtil.AddXmlAttributes(target, attributes, false, new[] { "c" });
			Assert.Equal("<t a=\"old\" b=\"1\" />", target.OuterXml);

			XmlUtil.AddXmlAttributes(target, attributes);
			Assert.Equal("<t a=\"new\" b=\"1\" c=\"2\" />", target.OuterXml);
		}

		[Fact]
		public void CreateElementCreatesWhatIsMissingOnceWithTheAttributesItsConditionsName()
		{
			var doc = new XmlDocument();

			// The path mixes quote styles inside an and-condition. The second call, with a leading
			// slash, a double slash and other quotes, must return the same c rather than create a
			// second one.
			XmlNode c = XmlUtil.CreateElement(doc, "a/b[@x='1' and @y=\"2\"]/c");
			Assert.Same(c, XmlUtil.CreateElement(doc, "/a//b[@x='1' and @y='2']/c"));
			// A ]/ inside quotes must not split the path, an or-condition still creates one b with
			// both attributes, and a trailing @z creates an empty attribute and returns it.
			XmlNode attribute = XmlUtil.CreateElement(doc, "a/b[@x=']/' or @y=3]/@z");

			Assert.Equal(XmlNodeType.Attribute, attribute.NodeType);
			Assert.Equal("<a><b x=\"1\" y=\"2\"><c /></b><b x=\"]/\" y=\"3\" z=\"\" /></a>", doc.OuterXml);
		}

		[Fact]
		public void CreateElementThrowsForAnUnsupportedJoinerOrAStepUnderAnAttribute()
		{
			var doc = new XmlDocument();
			XmlUtil.CreateElement(doc, "a");

			// A + joiner is refused, and the next assertion shows nothing was added under a before
			// the exception.
			Assert.Throws<ArgumentException>(() => XmlUtil.CreateElement(doc, "a/b[@x=1 + 1]"));
			Assert.False(doc.DocumentElement.HasChildNodes);
			Assert.Throws<ApplicationException>(() => XmlUtil.CreateElement(doc, "a/@x/@y"));
		}

		[Fact]
		public void CloneNodeInsertsAtTheAskedPositionAndLeavesNamedAttributesOut()
		{
			XmlElement parent = Load("<p><x/><y/></p>");
			XmlElement node = Load("<n keep=\"1\" drop=\"2\"><c/></n>");

			XmlUtil.AddChildNode(parent, "z");
			// This clone is deep and goes after the first child, without the drop attribute. The
			// next call clones shallow at the front and keeps every attribute.
			XmlUtil.CloneNode(parent, node, parent.FirstChild, true, new[] { "drop" }, ElementInsertPosition.AfterSibling);
			XmlUtil.CloneNode(parent, node, null, false, null, ElementInsertPosition.First);

			Assert.Equal("<p><n keep=\"1\" drop=\"2\" /><x /><n keep=\"1\"><c /></n><y /><z /></p>", parent.OuterXml);
			Assert.Throws<ArgumentNullException>(() => XmlUtil.CloneNode(parent, node, null, true, null, ElementInsertPosition.AfterSibling));
		}

		[Fact]
		public void CloneNodeIntoADocumentKeepsTheAttributes()
		{
			var doc = new XmlDocument();

			XmlUtil.CloneNode(doc, Load("<cfg version=\"2\"/>"), false);

			Assert.Equal("<cfg version=\"2\" />", doc.OuterXml);
		}

		[Fact]
		public void GetXmlNodeFindsTheChildWhoseAttributesMatch()
		{
			XmlElement parent = Load("<p><i id=\"1\" v=\"a\"/><i id=\"2\" v=\"b\"/></p>");

			Assert.Same(parent.ChildNodes[1], XmlUtil.GetXmlNode(parent, Load("<i id=\"2\"/>")));
			Assert.Null(XmlUtil.GetXmlNode(parent, Load("<i id=\"3\"/>")));
			// The list names attributes left out of the match. With id ignored, v="A" finds v="a",
			// so values are expected to compare without regard to case.
			Assert.Same(parent.ChildNodes[0], XmlUtil.GetXmlNode(parent, Load("<i id=\"3\" v=\"A\"/>"), new[] { "id" }));
		}

		[Fact]
		public void GetXmlNodeFindsAPrefixedElement()
		{
			XmlElement parent = Load("<r><p:item xmlns:p=\"urn:p\" k=\"1\"/></r>");

			Assert.Same(parent.FirstChild, XmlUtil.GetXmlNode(parent, Load("<p:item xmlns:p=\"urn:p\" k=\"1\"/>")));
		}

		[Fact]
		public void MergeXmlOfTwoStringsGivesADocumentThatLoadsAgain()
		{
			string merged = XmlUtil.MergeXml("<task><action>Read</action></task>", "<task><comment>Remember to close</comment></task>");

			Assert.Equal("<task><action>Read</action><comment>Remember to close</comment></task>", Load(merged).OuterXml);
		}

		/// <summary>
		/// Rows in order: _valueAttributes copies the named value, or removes it when the source
		/// lacks it; _doNotOverwriteAttributes keeps existing values but adds new ones;
		/// _removeAttributes deletes; _appendToAttribute joins with a space or the given delimiter
		/// and skips a value already there, ignoring case; a missing element is cloned whole;
		/// DoNotAddIfMissing drops it; RemoveChildren empties the target without adding the
		/// source's children; RemoveParent removes the matched parent; then come the insert
		/// positions; _if="false" and _unless="yes" drop an element, while "off" and "no" keep it;
		/// text replaces text; comments pass. No control attribute reaches the result.
		/// </summary>
		[Theory]
		[InlineData("<r><i id=\"1\" v=\"a\"/></r>", "<r><i id=\"1\" v=\"b\" _valueAttributes=\"v\"/></r>", "<r><i id=\"1\" v=\"b\" /></r>")]
		[InlineData("<r><i id=\"1\" v=\"a\"/></r>", "<r><i id=\"1\" _valueAttributes=\"v\"/></r>", "<r><i id=\"1\" /></r>")]
		[InlineData("<r><i id=\"1\" v=\"a\"/></r>", "<r><i id=\"1\" v=\"b\" w=\"c\" _doNotOverwriteAttributes=\"v, w\"/></r>", "<r><i id=\"1\" v=\"a\" w=\"c\" /></r>")]
		[InlineData("<r><i id=\"1\" v=\"a\" w=\"b\"/></r>", "<r><i id=\"1\" _removeAttributes=\"v\"/></r>", "<r><i id=\"1\" w=\"b\" /></r>")]
		[InlineData("<r><i id=\"1\" c=\"a\"/></r>", "<r><i id=\"1\" c=\"b\" _appendToAttribute=\"c\"/></r>", "<r><i id=\"1\" c=\"a b\" /></r>")]
		[InlineData("<r><i id=\"1\" c=\"a\"/></r>", "<r><i id=\"1\" c=\"b\" _appendToAttribute=\"c\" _appendToAttributeDelimiter=\";\"/></r>", "<r><i id=\"1\" c=\"a;b\" /></r>")]
		[InlineData("<r><i id=\"1\" c=\"a b\"/></r>", "<r><i id=\"1\" c=\"B\" _appendToAttribute=\"c\"/></r>", "<r><i id=\"1\" c=\"a b\" /></r>")]
		[InlineData("<r><i id=\"1\"/></r>", "<r><i id=\"2\" v=\"x\" _valueAttributes=\"v\"><c _if=\"true\"/></i></r>", "<r><i id=\"1\" /><i id=\"2\" v=\"x\"><c /></i></r>")]
		[InlineData("<r/>", "<r><i _elementAction=\"DoNotAddIfMissing\"/></r>", "<r />")]
		[InlineData("<r v=\"a\"><c/></r>", "<r v=\"b\" _valueAttributes=\"v\" _elementAction=\"RemoveChildren\"><d/></r>", "<r v=\"b\"></r>")]
		[InlineData("<r><i id=\"1\"><f/></i><i id=\"2\"/></r>", "<r><i id=\"1\"><f _elementAction=\"RemoveParent\"/></i><!--after--></r>", "<r><i id=\"2\" /><!--after--></r>")]
		[InlineData("<r/>", "<r><i><![CDATA[a<b]]><?p d?></i></r>", "<r><i><![CDATA[a<b]]><?p d?></i></r>")]
		[InlineData("<r><a/></r>", "<r><b _elementInsertPosition=\"First\"/></r>", "<r><b /><a /></r>")]
		[InlineData("<r><a/><z/></r>", "<r><a/><b _elementInsertPosition=\"AfterSibling\"/></r>", "<r><a /><b /><z /></r>")]
		[InlineData("<r/>", "<r><i _if=\"false\"/><j _if=\"off\"/></r>", "<r><j /></r>")]
		[InlineData("<r/>", "<r><i _unless=\"yes\"/><j _unless=\"no\"/></r>", "<r><j /></r>")]
		[InlineData("<r><n lang=\"en\">old</n></r>", "<r><n lang=\"en\">new</n></r>", "<r><n lang=\"en\">new</n></r>")]
		[InlineData("<r><!--c--><a/></r>", "<r><!--c--><a/><!--d--></r>", "<r><!--c--><a /><!--d--></r>")]
		public void MergeXmlFollowsTheControlAttributesOfTheSource(string dest, string src, string expected)
		{
			XmlElement merged = Load(dest);

			// MergeXml changes the destination in place and returns true on success.
			Assert.True(XmlUtil.MergeXml(merged, Load(src)));
			Assert.Equal(expected, merged.OuterXml);
		}

		[Fact]
		public void MergeXmlFailsWhenAUniqueElementIsThereOrTextMeetsSeveralNodes()
		{
			// For a unique element that is already present, the element form returns false, while
			// the string form throws ApplicationException for the same input.
			Assert.False(XmlUtil.MergeXml(Load("<r><i id=\"1\"/></r>"), Load("<r><i id=\"2\" _uniqueElementInParent=\"true\"/></r>")));
			Assert.Throws<ApplicationException>(() => XmlUtil.MergeXml("<r><i id=\"1\"/></r>", "<r><i id=\"2\" _uniqueElementInParent=\"true\"/></r>"));
			// Source text meeting a destination with more than one child node throws
			// NotImplementedException.
			Assert.Throws<NotImplementedException>(() => XmlUtil.MergeXml(Load("<r><a/><b/></r>"), Load("<r>text</r>")));
		}
	}
}

namespace KSArmory;

/// <summary>Tells a bodies file from a pack, since both are XML files that sit side by side.</summary>
internal static class BodyReader
{
    /// <summary>True for a bodies file: one whose root element is <c>&lt;Bodies&gt;</c>.</summary>
    public static bool IsBodies(string text)
    {
        try
        {
            using var reader = XmlReader.Create(new StringReader(text));
            // Only the root is read; the rest of the file is the reader's business.
            return reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Bodies";
        }
        catch (XmlException)
        {
            // Text that is not XML is no bodies file; the pack reader reports it.
            return false;
        }
    }
}

/*
 * Byte values for the parts of a DER/ASN.1 identifier octet: universal tag numbers, the
 * constructed-form bit and the class bits. For tag numbers below 31 the octet is class | form |
 * tag, so UNIVERSAL | CONSTRUCTED | SEQUENCE gives 0x00 | 0x20 | 0x10 = 0x30.
 */
namespace OracleInternal.DerAsn1Types
{
    internal enum OracleDerAsn1TypeTag : byte
    {
        NONE = 0,
        BOOLEAN         = 0x01,
        INTEGER         = 0x02,
        BITSTRING       = 0x03,
        OCTETSTRING     = 0x04,
        NULL            = 0x05,
        OBJECTIDENTIFIER= 0x06,
        OBJECTDESCRIPTOR= 0x07,
        INSTANCEOF_EXTERNAL = 0x08,
        REAL            = 0x09,
        ENUMERATED      = 0x0A,
        EMBEDDEDPDV     = 0x0B,
        UTF8STRING      = 0x0C,
        RELATIVEOID     = 0x0D,
        NUMERICSTRING   = 0x12,
        PRINTABLESTRING = 0x13,
        TELETEXSTRING   = 0x14,
        VIDEOTEXSTRING  = 0x15,
        IA5STRING       = 0x16,
        UTCTIME         = 0x17,
        GENERALIZEDTIME = 0x18,
        GRAPHICSTRING   = 0x19,
        VISIBLESTRING   = 0x1A,
        GENERALSTRING   = 0x1B,
        UNIVERSALSTRING = 0x1C,
        CHARACTERSTRING = 0x1D,
        BMPSTRING       = 0x1E,
        SEQUENCE        = 0x10,
        SET             = 0x11
    }

    /// <summary>
    /// Only bit 0x20 of the identifier octet differs between the two forms; a primitive encoding
    /// leaves it clear.
    /// </summary>
    internal enum OracleDerAsn1TypeEncodedForm : byte
    {
        PRIMITIVE       = 0x00,
        CONSTRUCTED     = 0x20
    }

    /// <summary>
    /// These occupy the top two bits, so masking an identifier octet with 0xC0 always yields one of
    /// these four values.
    /// </summary>
    internal enum OracleDerAsn1TypeClass : byte
    {
        UNIVERSAL       = 0x00,
        APPLICATION     = 0x40,
        CONTEXTSPECIFIC = 0x80,
        PRIVATE         = 0xC0
    }
}

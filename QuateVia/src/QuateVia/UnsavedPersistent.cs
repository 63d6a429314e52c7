/*
 * Declares an empty class in the QuateVia namespace, with no members.
 */
using QuateVia;
using System.Xml.XPath;
using UnityEngine;

namespace QuateVia
{
    public class UnsavedPersistent
    {
    }
}

/*
 * Holds a four-part version number and its log URL, as Client and Server exchange it.
 */
using System;

namespace BelmeRex.API.DTO
{
    public class Version
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
        public String LogURL { get; set; }
    }
}

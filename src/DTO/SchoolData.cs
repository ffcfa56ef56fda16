/*
 * Carries the app and the five school fields that Client writes and Server reads, one line each.
 */
using MilaLia.Core.Shared;
using System;

namespace BelmeRex.API.DTO
{
    public class SchoolData
    {
        public AppItem App { get; set; }
        public String Name { get; set; }
        public String PrintName { get; set; }
        public String NIF { get; set; }
        public String ClientCod { get; set; }
        public String Email { get; set; }
    }
}

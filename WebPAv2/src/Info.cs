/*
 * Exposes the application version as a constant, whose value is copied into referencing assemblies
 * when they compile.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WebPAv2
{
    public static class Info
    {
        public const string Version = "6.0";
    }
}

/*
 * Carries a connection string, a numeric database type and a file extension.
 */
using System;
using System.Security.Cryptography;

public class DatabaseConfiguration
{
    public string ConnectionString { get; set; }
    public Int32 DatabaseType {  get; set; }
    public string FileExtension { get; set; }
}

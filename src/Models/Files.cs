/*
 * Plain holder for a file's name, length and type; no DbSet exposes it.
 */
using System;
using System.Web;

namespace fyp.Models
{
    public class Files
    {
        public string Name { get; set; }
        public int Length { get; set; }
        public string Type { get; set; }
    }
}

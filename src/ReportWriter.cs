/*
 * Writes a plain-text report line by line to one file. The constructor creates or overwrites that
 * file and starts it with the date and time it was generated. close must be called to flush the
 * buffered lines.
 */
using System;
using System.Text;
using System.IO;

namespace PopImagesParserNET
{
    public class ReportWriter
    {
        String fileName = null;
        StreamWriter writer = null;

        public ReportWriter(String fileName)
        {
            this.fileName = fileName;
            // ASCII encoding writes any character outside that range as a question mark.
            writer = new StreamWriter(fileName,false,Encoding.ASCII);
            writer.WriteLine("Report Generated on " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            
            
        }

        public void write(String line)
        {
            if (writer != null)
                writer.WriteLine(line);
            else
                Console.WriteLine("Unable to write as ReportWriter instance is null");
        
        }

        public void close()
        {
            if (writer != null)
            {
                writer.Flush();
                writer.Close();
            }
        
        }
        
    }
}

/*
 * Turns calendar text from a reader or a named file into a list of CalendarDav objects in two
 * stages, parsing it into elements and then reading calendars from them, and writes a single
 * CalendarDav back to a TextWriter.
 */
using System.Collections.Generic;
using System.IO;
using DalbeVia.iCalendar.Serialization.Parsing;

namespace DalbeVia.iCalendar.Serialization
{
    public static class Serilaizer
    {
        

        public static List<CalendarDav> Deserialize(TextReader reader)
        {
            var p = new CalendarTreeParser(reader);
            // Parse runs before Result is read, and TreeReader then builds calendars from those
            // elements.
            p.Parse();
            var elements = p.Result;
            var calendars = TreeReader.Read(elements);
            return calendars;
        }

        /// <summary>
        /// 从一个文件里反序列化
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<CalendarDav> Deserialize(string filename)
        {
            // The using declaration disposes the parser when the method returns, after the
            // calendars are built.
            using var p = new CalendarTreeParser(filename);
            p.Parse();
            var elements= p.Result;
            var calendars = TreeReader.Read(elements);
            return calendars;
        }

        
        /// <summary>
        /// 序列化，可以使用any类型的流，如果是文件则用file.open代替
        /// </summary>
        /// <param name="calendar"></param>
        /// <param name="writer"></param>
        public static void Serialize(CalendarDav calendar, TextWriter writer)
        {            
            var serializer = new CalendarSerializer();           
            serializer.Serialize(writer,calendar);
        }
    }
}

/*
 * Marks whether a property carries its own value or only groups child properties, like an object
 * in JSON.
 */
namespace DalbeVia.iCalendar.Serialization.Entities
{
    public enum PropertyType
    {
        /// <summary>
        /// 一个属性包含自己的值。例如DTSTART:卡列瓦拉市当地时间1997年7月14日13:30,则DTSTART就是value类型      
        /// </summary>
        Value,
        /// <summary>
        /// 一个属性指向自己的子属性，在结构上自己就只包含子属性的内容（复合属性（json里是对象类型）），而不直接包含自己的属性
        /// </summary>
        Fileds,
    }

   


}

/*
 * An entity with only a name, which the query repository fills from the tb_Company table.
 */
namespace dotTime.EntityFramework.Entities
{
    public class Company
    {
        public string Name { get; set; }
    }
}

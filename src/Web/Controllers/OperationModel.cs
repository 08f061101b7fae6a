/*
 * Defines an operation with an id and a name, requires an id to be chosen when a model is
 * validated, and supplies a fixed in-memory list of ten operations.
 */
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
namespace Uploader.Controllers
{
    public class OperationModel
    {
       /// <summary>
       /// Validation fails with this message when OperationId is null, empty or only whitespace, so
       /// a form posted with no item selected is rejected.
       /// </summary>
       [Required(ErrorMessage = "Please Select an Item")]
       public string OperationId { get; set; }
        public string OperationName { get; set; }
        /// <summary>
        /// A parameterless constructor lets model binding create the instance before it sets the
        /// properties.
        /// </summary>
        public OperationModel() { }
        public OperationModel(string OperationId, string OperationName)
        {
            // The parameters share the property names, so "this." is needed to assign to the
            // properties rather than to the parameters themselves.
            this.OperationId = OperationId;
            this.OperationName = OperationName;
        }
        /// <summary>
        /// Builds a new list on each call, so a caller can change it without affecting later calls.
        /// The ids run in order from 1001 to 1010.
        /// </summary>
        public static List<OperationModel> GetAllRecords()
        {
            List<OperationModel> list = new List<OperationModel>();
            list.Add(new OperationModel("1001", "ALFKI"));
            list.Add(new OperationModel("1002", "ANATR"));
            list.Add(new OperationModel("1003", "ANTON"));
            list.Add(new OperationModel("1004", "BLONP"));
            list.Add(new OperationModel("1005", "BOLID"));
            list.Add(new OperationModel("1006", "MARTIN"));
            list.Add(new OperationModel("1007", "CACTU"));
            list.Add(new OperationModel("1008", "VINCET"));
            list.Add(new OperationModel("1009", "JOHN"));
            list.Add(new OperationModel("1010", "MATHEW"));
            return list;
        }
    }
}

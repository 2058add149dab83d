/*
 * Builds the in-memory Pilot-ICE client that the SYRELIN service tests run against. The
 * constructor adds the SYRELIN object types by name, a workflow state machine bound to the task
 * type, and an organisation tree with two people. PilotServices derives from this class and builds
 * the services on top of the client.
 */
using Ascon.Pilot.SDK;
using PilotHost;

namespace SYRELIN.Tests.PilotIceServices
{
    /// <summary>
    /// An in-memory Pilot-ICE client holding the SYRELIN configuration: the object types, the task
    /// workflow, and a company with one department of two people, the admin working in the client.
    /// </summary>
    public class PilotConfiguration
    {
        public PilotConfiguration()
        {
            // Each type is added by name only, with no attributes.
            foreach (var name in new[]
                     {
                         "SYRELIN_Root", "SYRELIN_Schedule", "SYRELIN_Work_Dictionary", "SYRELIN_Role_Container", "SYRELIN_Role",
                         "SYRELIN_Global_Resource_Pool", "SYRELIN_Data_Version", "SYRELIN_Layout_Container", "SYRELIN_Layout",
                         "SYRELIN_Custom_Field_Description_Container", "SYRELIN_Custom_Field_Description",
                         "SYRELIN_Custom_Field_Container", "SYRELIN_Custom_Field", "SYRELIN_Journal_Record_Container",
                         "SYRELIN_Journal_Record", "SYRELIN_Event_Log_Container", "SYRELIN_Event_Log_Record",
                         "SYRELIN_Plan_Folder", "SYRELIN_Plan"
                     })
            {
                Client.AddType(name);
            }

            // The executor takes and submits a task, the initiator accepts or returns it.
            var machine = Client.AddUserStateMachine();
            var assigned = Client.AddUserState("assigned").Id;
            var inProgress = Client.AddUserState("inProgress").Id;
            var onValidation = Client.AddUserState("onValidation").Id;
            var done = Client.AddUserState("done").Id;
            var revoked = Client.AddUserState("revoked").Id;
            // The transition from the system's no-state state takes a new task to assigned with no
            // role required.
            machine.AddTransition(SystemStates.TASK_NONE_STATE_ID, assigned);
            machine.AddTransition(assigned, inProgress, "&responsible");
            machine.AddTransition(inProgress, onValidation, "&responsible");
            machine.AddTransition(onValidation, done, "&initiator");
            machine.AddTransition(onValidation, assigned, "&initiator");
            // Either role may revoke an assigned task.
            machine.AddTransition(assigned, revoked, "&responsible", "&initiator");
            // The task type's state attribute refers to the machine through its id as a string,
            // which ties this workflow to task_simple.
            Client.AddType("task_simple", attributes: new TypeAttribute("state", configuration: machine.Id.ToString()));

            var company = Client.AddOrganisationUnit("Company");
            Department = Client.AddOrganisationUnit("Design department", company.Id);
            // Both positions sit under the department, and the chief's is marked as chief.
            var chief = Client.AddOrganisationUnit("Chief engineer", Department.Id, isPosition: true, isChief: true);
            var engineer = Client.AddOrganisationUnit("Engineer", Department.Id, isPosition: true);
            Admin = Client.AddPerson("admin", "Anna Admin", true, chief.Id);
            Engineer = Client.AddPerson("engineer", "Egor Engineer", false, engineer.Id);
            // The client works as the admin, so services built on it act for Anna Admin.
            Client.CurrentPerson = Admin;
        }

        /// <summary>
        /// The property initializer makes the client before the constructor body runs, so the body
        /// can already use it.
        /// </summary>
        public PilotClient Client { get; } = new PilotClient();

        public Person Admin { get; }

        public Person Engineer { get; }

        public OrganisationUnit Department { get; }
    }
}

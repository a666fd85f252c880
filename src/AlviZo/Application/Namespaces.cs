// Namespaces that the controllers import and that hold nothing yet.
namespace AlviZo.Application.OpenSRM { }
namespace AlviZo.Application.OrganizationManage { }

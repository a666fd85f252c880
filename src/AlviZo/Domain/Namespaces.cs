// Namespaces that the controllers import and that hold nothing yet.
namespace AlviZo.Domain.Entity.AuthorizeManage { }
namespace AlviZo.Domain.Entity.BaseManage { }
namespace AlviZo.Domain.Entity.LayersSystemManage { }
namespace AlviZo.Domain.Entity.OrganizationManage { }
namespace AlviZo.Domain.Entity.SRM { }
namespace AlviZo.Domain.Entity.SrmManage { }
namespace AlviZo.Domain.ViewModel { }
namespace AlviZo.Domain._03_Entity.SRM { }

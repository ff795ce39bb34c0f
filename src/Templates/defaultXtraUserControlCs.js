// Item wizard script: renders the template that Templates.inf names into the project folder,
// under the item name the user typed, and adds the file to the project.
function OnFinish(selProj, selObj) {
	var templatesPath = wizard.FindSymbol("TEMPLATES_PATH");
	var fso = new ActiveXObject("Scripting.FileSystemObject");
	var inf = fso.OpenTextFile(templatesPath + "\\Templates.inf");
	var template = inf.ReadLine();
	inf.Close();
	var file = wizard.FindSymbol("PROJECT_PATH") + "\\" + wizard.FindSymbol("ITEM_NAME");
	wizard.RenderTemplate(templatesPath + "\\" + template, file, false);
	selObj.AddFromFile(file);
}

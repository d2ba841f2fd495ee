/*
 * Project persistence: create with a "blank" template by default, list all, look up by slug (null
 * when absent), save, and write artifact or named-document content, each write returning a string.
 */
using System.Collections.Generic;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Projects;

public interface IProjectRepository
{
    Project Create(string name, string description = "", string templateId = "blank");

    IReadOnlyList<Project> GetAll();

    Project? GetBySlug(string slug);

    void Save(Project project);

    string WriteArtifact(Project project, ArtifactKind kind, string content);

    string WriteDocument(Project project, string fileName, string content);
}
